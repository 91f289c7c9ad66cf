using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Hands a frame's ambient light, stored as second-order spherical harmonics, to the shaders
    /// through a property block.
    /// </summary>
    public static class SHUtils
    {
        private const int CoefficientsPerChannel = 9;

        /// <summary>
        /// The coefficients are 9 per colour channel, red first, then green, then blue (see
        /// ARRouteData.SphericalHarmonics). They are packed into the engine's ambient-probe shader
        /// constants (unity_SHAr/Ag/Ab, unity_SHBr/Bg/Bb, unity_SHC) and scaled by the scene's
        /// ambient intensity.
        /// </summary>
        public static void SetSHCoefficientsToPropertyBlock(float[] coefficients, MaterialPropertyBlock block, float intensity)
        {
            if (coefficients == null || coefficients.Length < CoefficientsPerChannel * 3)
                return;

            string[] aNames = { "unity_SHAr", "unity_SHAg", "unity_SHAb" };
            string[] bNames = { "unity_SHBr", "unity_SHBg", "unity_SHBb" };

            for (var channel = 0; channel < 3; channel++)
            {
                var o = channel * CoefficientsPerChannel;
                // Linear band (order 1) plus the constant term minus the part of the z^2 term that
                // is constant.
                block.SetVector(aNames[channel], new Vector4(
                    coefficients[o + 3],
                    coefficients[o + 1],
                    coefficients[o + 2],
                    coefficients[o] - coefficients[o + 6]) * intensity);
                // Quadratic band without the x^2-y^2 term.
                block.SetVector(bNames[channel], new Vector4(
                    coefficients[o + 4],
                    coefficients[o + 5],
                    coefficients[o + 6] * 3f,
                    coefficients[o + 7]) * intensity);
            }

            // The x^2-y^2 term of each channel.
            block.SetVector("unity_SHC", new Vector4(
                coefficients[8] * intensity,
                coefficients[CoefficientsPerChannel + 8] * intensity,
                coefficients[2 * CoefficientsPerChannel + 8] * intensity,
                1f));
        }
    }
}
