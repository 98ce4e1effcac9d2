Shader "NaturalSurface"
{
    SubShader
    {
        Pass
        {
        }
    }
}
