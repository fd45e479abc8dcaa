// Stand-in for Unity Standard Assets' Blur image effect (UnityStandardAssets.ImageEffects), written for this project
// from its callers. Nothing is drawn: the component only keeps the shader the game gives it and its enabled state.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class Blur : MonoBehaviour
    {
        public Shader blurShader;
    }
}
