Shader "NaturalWater"
{
    SubShader
    {
        Pass
        {
        }
    }
}
