Shader "WeatherSky"
{
    SubShader
    {
        Pass
        {
        }
    }
}
