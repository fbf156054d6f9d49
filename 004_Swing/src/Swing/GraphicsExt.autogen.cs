/*
 * Draws a quad that fills the viewport in GL orthographic space, using one pass of a given
 * material. Both methods push the GL matrix, load an orthographic projection, set the pass, emit
 * four textured vertices and pop the matrix again, so the caller's matrix is left unchanged.
 * drawFullscreenQuad tints the material through the cached "_Color" ID. drawFullscreenTexture
 * reads only the texture's size and insets the quad so that size's aspect ratio is kept, with bars
 * along the shorter sides.
 */
using UnityEngine;

namespace Swing {
    /**
     * GraphicsExt
     */
    public static class GraphicsExt {

        public static class ShaderID {
            /// <summary>
            /// Resolved once from the property name so each draw call passes an int instead of
            /// hashing the string again.
            /// </summary>
            public static readonly int color = Shader.PropertyToID("_Color");
        }

        public static void drawFullscreenQuad(Material _material, int _pass) {
            drawFullscreenQuad(_material, _pass, Color.white);
        }

        public static void drawFullscreenQuad(Material _material, int _pass, Color _color) {
            GL.PushMatrix();
            GL.LoadOrtho ();

            // The color is set before SetPass so the pass is activated with it already in place.
            _material.SetColor (ShaderID.color, _color);
            _material.SetPass (_pass);
            GL.Begin (GL.QUADS);
            {
                GL.TexCoord (new Vector3 (0.0f, 0.0f, 0.0f));
                GL.Vertex3 (0f, 0f, 0.1f);
                GL.TexCoord (new Vector3 (1.0f, 0.0f, 0.0f));
                GL.Vertex3 (1.0f, 0.0f, 0.1f);
                GL.TexCoord (new Vector3 (1.0f, 1.0f, 0.0f));
                GL.Vertex3 (1.0f, 1.0f, 0.1f);
                GL.TexCoord (new Vector3 (0.0f, 1.0f, 0.0f));
                GL.Vertex3 (0.0f, 1.0f, 0.1f);
            }
            GL.End ();

            GL.PopMatrix ();
        }

        public static void drawFullscreenTexture(Texture _texture, Material _material, int _pass) {
            // Example: a 1920x1080 screen gives screenR 1.778 and a 1024x1024 texture gives texR
            // 1.0. That takes the first branch: pvX = 0.5625 and pX = 0.21875, so the quad spans x
            // from 0.21875 to 0.78125 and is centered. When the two ratios are equal, both offsets
            // stay 0 and the quad fills the screen.
            float screenR = (float)Screen.width / Screen.height;
            float texR = (float)_texture.width / _texture.height;
            float pX = 0;
            float pY = 0;
            if(screenR > texR) {
                // larger
                float pvX = texR / screenR;
                pX = (1f - pvX) * 0.5f;
            } else if(screenR < texR) {
                // more squared
                float pvY = screenR / texR;
                pY = (1f - pvY) * 0.5f;
            }

            GL.PushMatrix();
            GL.LoadOrtho ();
            _material.SetPass (_pass);
            {
                GL.Begin (GL.QUADS);
                {
                    // Texture coordinates stay at 0 and 1, so the whole texture is mapped. Only
                    // the vertex positions move inward by pX and pY.
                    GL.TexCoord (new Vector3 (0f, 0f, 0.0f));
                    GL.Vertex3 (0f + pX, 0f + pY, 0.1f);
                    GL.TexCoord (new Vector3 (1f, 0f, 0.0f));
                    GL.Vertex3 (1f - pX, 0f + pY, 0.1f);
                    GL.TexCoord (new Vector3 (1f, 1f, 0.0f));
                    GL.Vertex3 (1f - pX, 1f - pY, 0.1f);
                    GL.TexCoord (new Vector3 (0f, 1f, 0.0f));
                    GL.Vertex3 (0f + pX, 1f - pY, 0.1f);
                }
                GL.End ();
            }
            GL.PopMatrix ();
        }
    }
}
