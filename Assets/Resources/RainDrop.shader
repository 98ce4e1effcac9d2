Shader "RainDrop"
{
    SubShader
    {
        Pass
        {
        }
    }
}
