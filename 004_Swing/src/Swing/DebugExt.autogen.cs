using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Swing {
    /** Pass through UnityEngine.Debug */
    public static partial class DebugExt {

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Log(object message, LogType logType) {
        #if SUPPORT_DEBUGEXT
            Debug.unityLogger.Log(logType, message);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Log(object message, Object context, LogType logType){
        #if SUPPORT_DEBUGEXT
            Debug.unityLogger.Log(logType, message, context);
        #endif
        }

        public static void LogFormat(LogType logType, string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.unityLogger.LogFormat(logType, format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogFormat(LogType logType, Object context, string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.unityLogger.LogFormat(logType, context, format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Log(LogType logType, Object context, string message){
        #if SUPPORT_DEBUGEXT
            Debug.unityLogger.Log(logType, (object)message, context);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Log(object message) {
        #if SUPPORT_DEBUGEXT
            Debug.Log(message);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Log(object message, Object context) {
        #if SUPPORT_DEBUGEXT
            Debug.Log(message, context);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogWarning(object message) {
        #if SUPPORT_DEBUGEXT
            Debug.LogWarning(message);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogWarning(object message, Object context){
        #if SUPPORT_DEBUGEXT
            Debug.LogWarning(message, context);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogError(object message) {
        #if SUPPORT_DEBUGEXT
            Debug.LogError(message);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogError(object message, Object context) {
        #if SUPPORT_DEBUGEXT
            Debug.LogError(message, context);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogException(Exception exception) {
        #if SUPPORT_DEBUGEXT
            Debug.LogException(exception);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogException(Exception exception, Object context) {
        #if SUPPORT_DEBUGEXT
            Debug.LogException(exception, context);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT"), DebuggerStepThrough, DebuggerHidden]
        public static void LogFormat(string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.LogFormat(format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogFormat(Object context, string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.LogFormat(context, format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogWarningFormat(string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.LogWarningFormat(format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogWarningFormat(Object context, string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.LogWarningFormat(context, format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogErrorFormat(string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.LogErrorFormat(format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogErrorFormat(Object context, string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.LogErrorFormat(context, format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogExceptionFormat(string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.unityLogger.LogFormat(LogType.Exception, format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogExceptionFormat(Object context, string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            Debug.unityLogger.LogFormat(LogType.Exception, context, format, args);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogTime(object value) {
            LogFormat("[Time {0}] {1}", Time.time, value);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogTimeFormat(string format, params object[] args) {
            LogFormat("[Time {0}] {1}", Time.time, string.Format(format, args));
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogTime(string message) {
            LogFormat("[Time {0}] {1}", Time.time, message);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogFrame(object value) {
            LogFormat("[Frame {0}] {1}", Time.frameCount, value);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogFrameFormat(string format, params object[] args) {
            LogFormat("[Frame {0}] {1}", Time.frameCount, string.Format(format, args));
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogFrame(string message) {
            LogFormat("[Frame {0}] {1}", Time.frameCount, message);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertFormat(LogType logType, bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion) {
                Debug.unityLogger.LogFormat(logType, format, args); 
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertFormat(bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(LogType.Assert, format, args);
            }
        #endif
        }
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertWarningFormat(bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(LogType.Warning, format, args);
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertErrorFormat(bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(LogType.Error, format, args);
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertExceptionFormat(bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(LogType.Exception, format, args);
            }
        #endif
        }

        /** Log like Unity */
        public static void AssertException(bool assertion, string message) {
            AssertExceptionFormat(assertion, message);
        }

        /** Log like Unity */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertFormat(LogType logType, Object context, bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(logType, context, format, args);
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertFormat(Object context, bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(LogType.Assert, context, format, args);
            }
        #endif
        }
        /** Log like Unity */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Assert(Object context, bool assertion, string message) {
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.Log(LogType.Assert, (object)message, context);
            }
        #endif
        }
        /** Log like Unity */
        public static void Assert(bool assertion, string message) {
            Assert(null, assertion, message);
        }
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertWarningFormat(Object context, bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(LogType.Warning, context, format, args);
            }
        #endif
        }
        /** Log like Unity */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertWarning(Object context, bool assertion, string message) {
        #if SUPPORT_DEBUGEXT
            AssertFormat(context, assertion, message);
        #endif
        }
        /** Log like Unity */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertWarning(bool assertion, string message) {
            AssertWarning(null, assertion, message);
        }
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertErrorFormat(Object context, bool assertion, string format, params object[] args) { 
        #if SUPPORT_DEBUGEXT
            if(!assertion){
                Debug.unityLogger.LogFormat(LogType.Error, context, format, args);
            }
        #endif
        }
        /** Log like Unity */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertError(Object context, bool assertion, string _message) {
        #if SUPPORT_DEBUGEXT
            AssertFormat(context, assertion, _message);
        #endif
        }
        /** Log like Unity */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void AssertError(bool assertion, string _message) {
            AssertError(null, assertion, _message);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogArray(IList array) {
            Log(array.Join(","));
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogArray(string header, IList array) {
            Log(header + ": " + array.Join(","));
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LogArray(IList array, string separator) {
            Log(array.Join(separator));
        }

        /** 
        Format is for providing a "{0}" pattern in the message that will be replaced by the array joined with the provided separator
        "Array: {0}"
        **/
        public static void LogArray(string format, IList array, string separator) {
            Log(string.Format(format, array.Join(separator)));
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Label(object value) {
        #if SUPPORT_DEBUGEXT
            OnGUI(value);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Label(string message) {
        #if SUPPORT_DEBUGEXT
            OnGUI(message);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void LabelFormat(string format, params object[] args) {
        #if SUPPORT_DEBUGEXT
            OnGUI(string.Format(format, args));
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawRay(Vector3 position, Vector3 direction) {
        #if SUPPORT_DEBUGEXT
            Debug.DrawRay(position, direction);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawRay(Vector3 position, Vector3 direction, Color color) {
        #if SUPPORT_DEBUGEXT
            Debug.DrawRay(position, direction, color);
        #endif
        }

        /**
         * The MonoBehaviour given as parameter is defined just to be used for IEnumerator. An alternative could be for SwingDebug
         * to be a MonoBehaviurs itself to provide this behaviour
         */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawRay(MonoBehaviour coroutineHolder, Vector3 position, Vector3 direction) {
        #if SUPPORT_DEBUGEXT
            coroutineHolder.StartCoroutine(drawRay(position, direction, m_defaultColor, m_defaultLineLength));
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawRay(MonoBehaviour coroutineHolder, Vector3 position, Vector3 direction, float length) {
        #if SUPPORT_DEBUGEXT
            coroutineHolder.StartCoroutine(drawRay(position, direction, m_defaultColor, length));
        #endif
        }
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawRay(MonoBehaviour coroutineHolder, Vector3 position, Vector3 direction, Color color) {
        #if SUPPORT_DEBUGEXT
            coroutineHolder.StartCoroutine(drawRay(position, direction, color, m_defaultLineLength));
        #endif
        }
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawRay(MonoBehaviour coroutineHolder, Vector3 position, Vector3 direction, Color color, float length) {
        #if SUPPORT_DEBUGEXT
            coroutineHolder.StartCoroutine(drawRay(position, direction, color, length));
        #endif
        }

        private static IEnumerator drawRay(Vector3 position, Vector3 direction, Color color, float length) {
        #if SUPPORT_DEBUGEXT
            Debug.DrawRay(position, direction * length, color, m_defaultLifeTime);
            yield return new WaitForSeconds(m_defaultLifeTime);
        #endif
            yield break;
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Draw3Ray(MonoBehaviour coroutineHolder, Transform transform) {
        #if SUPPORT_DEBUGEXT
            coroutineHolder.StartCoroutine(drawRay(transform.position, transform.up, Color.green, m_defaultLineLength));
            coroutineHolder.StartCoroutine(drawRay(transform.position, transform.right, Color.red, m_defaultLineLength));
            coroutineHolder.StartCoroutine(drawRay(transform.position, transform.forward, Color.cyan, m_defaultLineLength));
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawLine(Vector3 start, Vector3 end) {
        #if SUPPORT_DEBUGEXT
            Debug.DrawLine(start, end);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawLine(Vector3 start, Vector3 end, Color color) {
        #if SUPPORT_DEBUGEXT
            Debug.DrawLine(start, end, color);
        #endif
        }

        /**
         * The MonoBehaviour given as parameter is defined just to be used for IEnumerator. An alternative could be for SwingDebug
         * to be a MonoBehaviurs itself to provide this behaviour
         */
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawLine(MonoBehaviour coroutineHolder, Vector3 start, Vector3 end) {
        #if SUPPORT_DEBUGEXT
            MonoBehaviour behaviour = coroutineHolder != null ? coroutineHolder : s_hook;
            if(coroutineHolder != null) {
                behaviour.StartCoroutine(drawLine(start, end, m_defaultColor, m_defaultLineLength));
            }
            else {
                s_hook.StartCoroutine(drawLine(start, end, m_defaultColor, m_defaultLineLength));
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawLine(MonoBehaviour coroutineHolder, Vector3 start, Vector3 end, float length) {
        #if SUPPORT_DEBUGEXT
            if(coroutineHolder != null) {
                coroutineHolder.StartCoroutine(drawLine(start, end, m_defaultColor, length));
            }
            else {
                s_hook.StartCoroutine(drawLine(start, end, m_defaultColor, length));
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawLine(MonoBehaviour coroutineHolder, Vector3 start, Vector3 end, Color color) {
        #if SUPPORT_DEBUGEXT
            if(coroutineHolder != null) {
                coroutineHolder.StartCoroutine(drawLine(start, end, color, m_defaultLineLength));
            }
            else {
                s_hook.StartCoroutine(drawLine(start, end, color, m_defaultLineLength));
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawLine(MonoBehaviour coroutineHolder, Vector3 start, Vector3 end, Color color, float length) {
        #if SUPPORT_DEBUGEXT
            if(coroutineHolder != null) {
                coroutineHolder.StartCoroutine(drawLine(start, end, color, length));
            }
            else {
                s_hook.StartCoroutine(drawLine(start, end, color, length));
            }
        #endif
        }

        private static IEnumerator drawLine(Vector3 start, Vector3 end, Color color, float length) {
        #if SUPPORT_DEBUGEXT
            Debug.DrawLine(start, start + (end - start) * length, color, m_defaultLifeTime);
            yield return new WaitForSeconds(m_defaultLifeTime);
        #endif
            yield break;
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireCube(Vector3 center, Vector3 size) {
            DrawWireCube(center, size, Color.magenta);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireCube(Vector3 center, Vector3 size, Color color) {
        #if SUPPORT_DEBUGEXT
            Vector3 p000 = center + size * (-0.5f), p111 = center + size * ( 0.5f);
            Vector3 p001 = new Vector3(p000.x, p000.y, p111.z), p110 = new Vector3(p111.x, p111.y, p000.z);
            Vector3 p010 = new Vector3(p000.x, p111.y, p000.z), p101 = new Vector3(p111.x, p000.y, p111.z);
            Vector3 p100 = new Vector3(p111.x, p000.y, p000.z), p011 = new Vector3(p000.x, p111.y, p111.z);
            Debug.DrawLine(p000, p100, color);
            Debug.DrawLine(p000, p010, color);
            Debug.DrawLine(p000, p001, color);
            Debug.DrawLine(p111, p011, color);
            Debug.DrawLine(p111, p101, color);
            Debug.DrawLine(p111, p110, color);
            Debug.DrawLine(p100, p101, color);
            Debug.DrawLine(p101, p001, color);
            Debug.DrawLine(p001, p011, color);
            Debug.DrawLine(p011, p010, color);
            Debug.DrawLine(p010, p110, color);
            Debug.DrawLine(p110, p100, color);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireSphere(Vector3 center, float radius) {
            DrawWireSphere(center, radius, Color.magenta);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireSphere(Vector3 center, float radius, Color color) {
        #if SUPPORT_DEBUGEXT
            Vector3 xAxis = center + Vector3.right * radius, xAxis_ = center - Vector3.right * radius;
            Vector3 yAxis = center + Vector3.up * radius, yAxis_ = center - Vector3.up * radius;
            Vector3 zAxis = center + Vector3.forward * radius, zAxis_ = center - Vector3.forward * radius;

            Debug.DrawLine(xAxis, yAxis, color);
            Debug.DrawLine(yAxis, xAxis_, color);
            Debug.DrawLine(xAxis_, yAxis_, color);
            Debug.DrawLine(yAxis_, xAxis, color);
            
            Debug.DrawLine(yAxis, zAxis, color);
            Debug.DrawLine(zAxis, yAxis_, color);
            Debug.DrawLine(yAxis_, zAxis_, color);
            Debug.DrawLine(zAxis_, yAxis, color);
            
            Debug.DrawLine(xAxis, zAxis, color);
            Debug.DrawLine(zAxis, xAxis_, color);
            Debug.DrawLine(xAxis_, zAxis_, color);
            Debug.DrawLine(zAxis_, xAxis, color);
        #endif
        }
        
        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireSphere(Vector3 center, Vector3 size, Color color) {
        #if SUPPORT_DEBUGEXT
            Vector3 xAxis = center + Vector3.right * size.x, xAxis_ = center - Vector3.right * size.x;
            Vector3 yAxis = center + Vector3.up * size.y, yAxis_ = center - Vector3.up * size.y;
            Vector3 zAxis = center + Vector3.forward * size.z, zAxis_ = center - Vector3.forward * size.z;

            Debug.DrawLine(xAxis, yAxis, color);
            Debug.DrawLine(yAxis, xAxis_, color);
            Debug.DrawLine(xAxis_, yAxis_, color);
            Debug.DrawLine(yAxis_, xAxis, color);
            
            Debug.DrawLine(yAxis, zAxis, color);
            Debug.DrawLine(zAxis, yAxis_, color);
            Debug.DrawLine(yAxis_, zAxis_, color);
            Debug.DrawLine(zAxis_, yAxis, color);
            
            Debug.DrawLine(xAxis, zAxis, color);
            Debug.DrawLine(zAxis, xAxis_, color);
            Debug.DrawLine(xAxis_, zAxis_, color);
            Debug.DrawLine(zAxis_, xAxis, color);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireCircle(Vector3 center, Vector3 normal, float radius, Color color, float duration = 0f, bool depthTest = true, int edgeCount = 16)
        {
        #if SUPPORT_DEBUGEXT
            Matrix4x4 mat = Matrix4x4.TRS(center, Quaternion.FromToRotation(Vector3.up, normal), Vector3.one * radius);
            Vector3 p0 = mat.MultiplyPoint(new Vector3(Mathf.Sin(0),0,Mathf.Cos(0)));
            Vector3 p1;
            for(int i = 1, n = edgeCount + 1 ; i < n ; i++)
            {
                p1 = mat.MultiplyPoint(new Vector3(Mathf.Sin( Mathf.PI * 2 * i / edgeCount), 0, Mathf.Cos(Mathf.PI * 2 * i / edgeCount)));
                Debug.DrawLine(p0,p1, color);
                p0 = p1; 
            }
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireCircle(Vector3 center, Vector3 normal, float radius, int edgeCount = 16)
        {
            DrawWireCircle(center, normal, radius, Color.magenta, 0, true, edgeCount);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireCircle(Vector3 center, float radius, Color color, float duration = 0f, bool depthTest = true, int edgeCount = 16)
        {
        #if SUPPORT_DEBUGEXT
            DrawWireCircle(center, Vector3.up, radius, color, duration, depthTest, edgeCount);
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawWireCircle(Vector3 center, float radius, int edgeCount = 16)
        {
            DrawWireCircle(center, radius, Color.magenta, 0, true, edgeCount);
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void Break() {
        #if SUPPORT_DEBUGEXT
            Debug.Break();
        #endif
        }

        [Conditional("SUPPORT_DEBUGEXT")]
        public static void DrawBezier(Bezier42 bezier, int sampleCount = 10) {
        #if SUPPORT_DEBUGEXT
            for(int sample = 1 ; sample <= sampleCount ; ++sample) {
                float t0 = (sample-1f)/sampleCount, t1 = (float)sample/sampleCount;
                Vector3 p0 = bezier.evaluate(t0);
                Vector3 p1 = bezier.evaluate(t1);
                Debug.DrawLine(EnumExtensions.localToWorld(Space.Self, p0), EnumExtensions.localToWorld(Space.Self, p1));
            }
        #endif
        }
    }
}
