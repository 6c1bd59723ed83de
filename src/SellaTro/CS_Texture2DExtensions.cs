using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Texture helpers: a sprite of the whole texture, a readable copy, quarter turns and
    /// rescaling in place, and alpha checks.
    /// </summary>
    public static class CS_Texture2DExtensions
    {
        /// <summary>
        /// A sprite covering the whole texture, pivoted at its centre; null for no texture.
        /// </summary>
        public static Sprite ConvertToSprite(this Texture2D _Texture)
        {
            if (_Texture == null) return null;
            return Sprite.Create(_Texture, new Rect(0, 0, _Texture.width, _Texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// An uncompressed RGBA32 copy that can be read and encoded, e.g. to send an image on.
        /// </summary>
        public static Texture2D Decompress(this Texture2D _Source)
        {
            Texture2D _Readable = new Texture2D(_Source.width, _Source.height, TextureFormat.RGBA32, false);
            _Readable.SetPixels(_Source.GetPixels());
            _Readable.Apply();
            return _Readable;
        }

        /// <summary>
        /// True when any pixel is not fully opaque.
        /// </summary>
        public static bool HasAlpha(this Texture2D _Texture)
        {
            foreach (Color _Pixel in _Texture.GetPixels()) { if (_Pixel.a < 1f) return true; }
            return false;
        }

        /// <summary>
        /// True when no pixel can be seen: the texture has no pixels or all are fully transparent.
        /// </summary>
        public static bool IsEmpty(this Texture2D _Texture)
        {
            foreach (Color _Pixel in _Texture.GetPixels()) { if (_Pixel.a > 0f) return false; }
            return true;
        }

        /// <summary>
        /// Turns the texture in place by _Degrees rounded to quarter turns; positive is
        /// anticlockwise, so -90 turns it a quarter clockwise.
        /// </summary>
        public static void Rotate(this Texture2D _Texture, float _Degrees)
        {
            int _QuarterTurns = ((Mathf.RoundToInt(_Degrees / 90f) % 4) + 4) % 4;
            for (int _Turn = 0; _Turn < _QuarterTurns; _Turn++)
            {
                int _Width = _Texture.width;
                int _Height = _Texture.height;
                Color[] _Source = _Texture.GetPixels();
                Color[] _Turned = new Color[_Source.Length];
                // Rows run bottom to top. A quarter turn anticlockwise sends (x, y) to
                // (height-1-y, x) in a texture _Height wide and _Width high.
                for (int y = 0; y < _Height; y++)
                    for (int x = 0; x < _Width; x++)
                        _Turned[x * _Height + (_Height - 1 - y)] = _Source[y * _Width + x];

                _Texture.Reinitialize(_Height, _Width, _Texture.format, false);
                _Texture.SetPixels(_Turned);
            }
            _Texture.Apply();
        }

        /// <summary>
        /// Resizes the texture in place to _Width by _Height, blending the nearest four pixels.
        /// </summary>
        public static void Scale(this Texture2D _Texture, int _Width, int _Height)
        {
            int _SourceWidth = _Texture.width;
            int _SourceHeight = _Texture.height;
            Color[] _Source = _Texture.GetPixels();
            Color[] _Scaled = new Color[_Width * _Height];
            for (int y = 0; y < _Height; y++)
            {
                // Pixel centres are matched, so 2 pixels scaled to 4 read at -0.25, 0.25, 0.75
                // and 1.25, clamped to the edges.
                float _SourceY = Mathf.Clamp((y + 0.5f) * _SourceHeight / _Height - 0.5f, 0, _SourceHeight - 1);
                int _Y0 = (int)_SourceY;
                int _Y1 = Mathf.Min(_Y0 + 1, _SourceHeight - 1);
                for (int x = 0; x < _Width; x++)
                {
                    float _SourceX = Mathf.Clamp((x + 0.5f) * _SourceWidth / _Width - 0.5f, 0, _SourceWidth - 1);
                    int _X0 = (int)_SourceX;
                    int _X1 = Mathf.Min(_X0 + 1, _SourceWidth - 1);
                    Color _Bottom = Color.Lerp(_Source[_Y0 * _SourceWidth + _X0], _Source[_Y0 * _SourceWidth + _X1], _SourceX - _X0);
                    Color _Top = Color.Lerp(_Source[_Y1 * _SourceWidth + _X0], _Source[_Y1 * _SourceWidth + _X1], _SourceX - _X0);
                    _Scaled[y * _Width + x] = Color.Lerp(_Bottom, _Top, _SourceY - _Y0);
                }
            }

            _Texture.Reinitialize(_Width, _Height, _Texture.format, false);
            _Texture.SetPixels(_Scaled);
            _Texture.Apply();
        }

        /// <summary>
        /// Makes the texture an exact copy of _Source: size, format and pixels.
        /// </summary>
        public static void CopyFrom(this Texture2D _Texture, Texture2D _Source)
        {
            _Texture.Reinitialize(_Source.width, _Source.height, _Source.format, false);
            _Texture.SetPixels(_Source.GetPixels());
            _Texture.Apply();
        }
    }
}
