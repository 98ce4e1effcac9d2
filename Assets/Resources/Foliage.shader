Shader "Foliage"
{
    SubShader
    {
        Pass
        {
        }
    }
}
