Shader "HoofMud"
{
    SubShader
    {
        Pass
        {
        }
    }
}
