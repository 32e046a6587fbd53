using UnityEngine;

namespace Live2D.Cubism.Rendering.Masking
{
    /// <summary>
    /// Offset and scale to apply when reading a given mask texture (representation of mask transform in shader).
    /// </summary>
    public struct CubismMaskTransform
    {
        /// <summary>
        /// 具有唯一性的id：该值播放期间自动按照调用顺序递增且具有唯一性
        /// </summary>
        static int _uniqueId;

        /// <summary>
        /// Offset to apply.
        /// </summary>
        public Vector2 Offset;

        /// <summary>
        /// Scale to apply (uniform).
        /// </summary>
        public float Scale;

        /// <summary>
        /// 具有唯一性的id：该值播放期间自动按照调用顺序递增且具有唯一性
        /// </summary>
        static int UniqueId
        {
            get
            {
                // The counter wraps after passing 1024. The getter yields 1, 2, … 1025 and then
                // starts again at 1, so a w value is never 0.
                if (_uniqueId > 1024)
                { 
                    _uniqueId = 0;
                }

                return _uniqueId += 1;
            }
        }

        /// <summary>
        /// Converts a <see cref="CubismMaskTransform"/> to a <see cref="Vector4"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value.</returns>
        public static implicit operator Vector4(CubismMaskTransform value)
        {
            // Each conversion takes the next id, so converting the same transform twice gives two
            // different w values.
            return new Vector4
            {
                x = value.Offset.x,
                y = value.Offset.y,
                z = value.Scale,
                w = UniqueId
            };
        }
    }
}
