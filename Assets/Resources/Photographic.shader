Shader "Photographic"
{
    SubShader
    {
        Pass
        {
        }
    }
}
