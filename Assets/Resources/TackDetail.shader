Shader "TackDetail"
{
    SubShader
    {
        Pass
        {
        }
    }
}
