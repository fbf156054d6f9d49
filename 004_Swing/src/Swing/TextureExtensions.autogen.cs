/*
 * Gives lazily created 2x2 solid-color textures, kept in static fields, and pixel-array
 * transforms. The arrays are row-major, with a pixel's index being x + y * width. The flips swap
 * pixel pairs in place. Rotation and transpose copy the source first, and their result is laid out
 * as an image that is height wide and width tall.
 */
using UnityEngine;

namespace Swing {
    /**
     * Utilties for Texture, Color, ...
     */
    public static class TextureUtility {

        public static Texture2D magentaTexture {
            get {
                // Unity's overloaded == also treats a destroyed texture as null, so a destroyed
                // texture is rebuilt on the next access.
                if(null == s_magenta) {
                    s_magenta = createTexture(Color.magenta);
                }
                return s_magenta;
            }
        }
        public static Texture2D redTexture {
            get {
                if(null == s_red) {
                    s_red = createTexture(Color.red);
                }
                return s_red;
            }
        }
        public static Texture2D greenTexture {
            get {
                if(null == s_green) {
                    s_green = createTexture(Color.green);
                }
                return s_green;
            }
        }
        public static Texture2D blueTexture {
            get {
                if(null == s_blue) {
                    s_blue = createTexture(Color.blue);
                }
                return s_blue;
            }
        }

        private static Texture2D createTexture(Color _color) {
            string name = "tex " + _color.toHexa();
            Texture2D res = new Texture2D(2,2);
            res.name = name;
            // HideAndDontSave keeps the texture out of the hierarchy and out of saved scenes. It
            // also keeps the texture from being unloaded automatically, so the cached reference
            // stays valid.
            res.hideFlags = HideFlags.HideAndDontSave;
            res.fill(_color);
            // Apply uploads the filled pixels to the GPU. Without this call the texture would
            // render with stale contents.
            res.Apply();
            return res;
        }
        private static Texture2D s_magenta, s_red, s_green, s_blue;


        public static void flipHorizontal(Texture2D _texture) {
            var pixels = _texture.GetPixels();
            flipHorizontal(pixels, _texture.width, _texture.height);
            // SetPixels changes only the CPU-side copy, so the caller has to call Apply to see the
            // result.
            _texture.SetPixels(pixels);
        }
        public static void flipVertical(Texture2D _texture) {
            var pixels = _texture.GetPixels();
            flipVertical(pixels, _texture.width, _texture.height);
            _texture.SetPixels(pixels);
        }

        /**
         * Image rotation CCW
         **/
        public static void rotateCCW(Color[] _pixels, int _width, int _height) {
            // The source is cloned because the destination index differs from the source index.
            // Writing in place would overwrite pixels that have not yet been read.
            Color[] src = _pixels.Clone() as Color[];
            for(int y = 0 ; y < _height ; ++y) {
                for(int x = 0 ; x < _width ; ++x) {
                    // Example with width 3 and height 2: the destination for x=0, y=0 is index 0,
                    // and it takes srcIndex 0 + 1*3 = 3, the first pixel of the last source row.
                    int srcIndex = x + (_height - 1 - y) * _width;
                    int dstIndex = y + x * _height;
                    _pixels[dstIndex] = src[srcIndex];
                }
            }
        }
        /**
         * Image rotation CW
         **/
        public static void rotateCW(Color[] _pixels, int _width, int _height) {
            Color[] src = _pixels.Clone() as Color[];
            for(int y = 0 ; y < _height ; ++y) {
                for(int x = 0 ; x < _width ; ++x) {
                    // Example with width 3 and height 2: for x=0, y=0 the code reads srcIndex 2,
                    // the last pixel of row 0, and writes it to index 0.
                    int srcIndex = (_width - 1 - x) + y * _width;
                    int dstIndex = y + x * _height;
                    _pixels[dstIndex] = src[srcIndex];
                }
            }
        }
        /**
         * Transpose
         **/
        public static void transpose(Color[] _pixels, int _width, int _height) {
            Color[] src = _pixels.Clone() as Color[];
            for(int y = 0 ; y < _height ; ++y) {
                for(int x = 0 ; x < _width ; ++x) {
                    int srcIndex = x + y * _width;
                    int dstIndex = y + x * _height;
                    _pixels[dstIndex] = src[srcIndex];
                }
            }
        }
        /**
         * Inplace
         */
        public static void flipHorizontal(Color[] _pixels, int _width, int _height) {
            // Integer division leaves the middle column of an odd width untouched. For example,
            // width 5 swaps columns 0 with 4 and 1 with 3.
            int widthDiv2 = _width / 2;
            for(int y = 0 ; y < _height ; ++y) {
                for(int x = 0 ; x < widthDiv2 ; ++x) {
                    int srcIndex = x + y * _width;
                    int dstIndex = (_width - 1 - x) + y * _width;
                    swap(_pixels, srcIndex, dstIndex);
                }
            }
        }
        /**
         * Inplace
         */
        public static void flipVertical(Color[] _pixels, int _width, int _height) {
            // Only the top half of the rows is walked, because each swap moves two rows. With an
            // odd height the middle row stays where it is.
            int heightDiv2 = _height / 2;
            for(int y = 0 ; y < heightDiv2 ; ++y) {
                for(int x = 0 ; x < _width ; ++x) {
                    int srcIndex = x + y * _width;
                    int dstIndex = x + (_height - 1 - y) * _width;
                    swap(_pixels, srcIndex, dstIndex);
                }
            }
        }
        public static void swap(Color[] _pixels, int _iA, int _iB) {
            Color tmp = _pixels[_iA];
            _pixels[_iA] = _pixels[_iB];
            _pixels[_iB] = tmp;
        }
    }
}
