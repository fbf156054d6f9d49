using UnityEngine;
using UnityEngine.Rendering;

namespace ZaltaTia.Seasons {
    /// <summary>
    /// Utilitário para passar informações aos shaders.
    /// </summary>
    public static class ShaderUtility {

        #region RENDER MASK

        /// <summary>
        /// Seta a máscara de renderização.
        /// </summary>
        /// <param name="_texture">Textura da máscara.</param>
        /// <param name="_type">Tipo da máscara em questão.</param>
        public static void setMaskBuffer(Texture _texture, RenderMask.Type _type) {
            // Only the two listed mask types bind anything. Any other value leaves both global
            // textures as they were.
            switch(_type) {
                case RenderMask.Type.Visibility:
                    Shader.SetGlobalTexture(ShaderID._MaskBuffer, _texture);
                    break;
                case RenderMask.Type.SeasonTransition:
                    Shader.SetGlobalTexture(ShaderID._TransitionBuffer, _texture);
                    break;
            }
        }

        #endregion

        #region FOG

        /// <summary>
        /// Seta os parâmetros de Fog no shader.
        /// </summary>
        /// <param name="_paramFrom">Fog de referência.</param>
        /// <param name="_paramTo">Fog de destino.</param>
        /// <param name="_lerpFactor">Fator de interpolação entre os fogs.</param>
        public static void setFogParameters(FogParameters _paramFrom, FogParameters _paramTo, float _lerpFactor) {
            // Both sides are always written, even when one is null, so neither side keeps values
            // from an earlier call. The blend factor is passed through unclamped.
            setFogParameters(_paramFrom, ShaderID._FogRampFrom, ShaderID._FogVolumeInfoFrom);
            setFogParameters(_paramTo, ShaderID._FogRampTo, ShaderID._FogVolumeInfoTo);

            Shader.SetGlobalFloat(ShaderID._FogRampBlend, _lerpFactor);
        }

        /// <summary>
        /// Seta os parâmetros de Fog no CommandBuffer passado.
        /// </summary>
        /// <param name="_cb">CommandBuffer em questão.</param>
        /// <param name="_paramFrom">Fog de referência.</param>
        /// <param name="_paramTo">Fog de destino.</param>
        /// <param name="_lerpFactor">Fator de interpolação entre os fogs.</param>
        public static void setFogParameters(CommandBuffer _cb, FogParameters _paramFrom, FogParameters _paramTo, float _lerpFactor) {
            // Here the commands are only recorded. The globals change when the buffer executes, so
            // they affect only draws issued after that point.
            setFogParameters(_cb, _paramFrom, ShaderID._FogRampFrom, ShaderID._FogVolumeInfoFrom);
            setFogParameters(_cb, _paramTo, ShaderID._FogRampTo, ShaderID._FogVolumeInfoTo);

            _cb.SetGlobalFloat(ShaderID._FogRampBlend, _lerpFactor);
        }

        /// <summary>
        /// Função privada que seta os parâmetros de Fog no CommandBuffer passado.
        /// </summary>
        /// <param name="_cb">CommandBuffer em questão.</param>
        /// <param name="_param">Parâmetros de Fog.</param>
        /// <param name="_fogRampID">ID da textura de rampa de Fog.</param>
        /// <param name="_fogVolumeInfoID">ID de informação do volume de Fog.</param>
        private static void setFogParameters(CommandBuffer _cb, FogParameters _param, int _fogRampID, int _fogVolumeInfoID) {
            // A null parameter still overwrites the globals with zero volume info and the default
            // ramp, so no fog from a previous call stays bound.
            if(_param == null) {
                _cb.SetGlobalVector(_fogVolumeInfoID, Vector4.zero);
                _cb.setGlobalTexture(_fogRampID, Manager.data.render.defaultFogRamp);
                return;
            }
            _cb.SetGlobalVector(_fogVolumeInfoID, _param.volumeInfo);
            // Unity's object truth test is false for both a missing and a destroyed texture, so in
            // either case the default ramp is used.
            _cb.setGlobalTexture(_fogRampID, _param.textureRamp ? _param.textureRamp : Manager.data.render.defaultFogRamp);
        }

        /// <summary>
        /// Função privada que seta os parâmetros de Fog no shader.
        /// </summary>
        /// <param name="_param">Parâmetros de Fog.</param>
        /// <param name="_fogRampID">ID da textura de rampa de Fog.</param>
        /// <param name="_fogVolumeInfoID">ID de informação do volume de Fog.</param>
        private static void setFogParameters(FogParameters _param, int _fogRampID, int _fogVolumeInfoID) {
            // This uses the same fallback as the command-buffer overload, but it applies
            // immediately to the global shader state.
            if(_param == null) {
                Shader.SetGlobalVector(_fogVolumeInfoID, Vector4.zero);
                Shader.SetGlobalTexture(_fogRampID, Manager.data.render.defaultFogRamp);
                return;
            }
            Shader.SetGlobalVector(_fogVolumeInfoID, _param.volumeInfo);
            Shader.SetGlobalTexture(_fogRampID, _param.textureRamp ? _param.textureRamp : Manager.data.render.defaultFogRamp);
        }

        #endregion
    }
}
