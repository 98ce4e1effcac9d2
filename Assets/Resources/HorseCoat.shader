Shader "HorseCoat"
{
    SubShader
    {
        Pass
        {
        }
    }
}
