Shader "Meadow"
{
    SubShader
    {
        Pass
        {
        }
    }
}
