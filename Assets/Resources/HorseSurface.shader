Shader "HorseSurface"
{
    SubShader
    {
        Pass
        {
        }
    }
}
