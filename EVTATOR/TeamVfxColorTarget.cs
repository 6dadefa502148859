/*
 * Colours one VFX layer for a team by taking the colour for its configured role from a palette.
 * That colour goes into the renderer's property block and to the layer's 2D light. When no
 * renderer or light is assigned in the inspector, it falls back to the components on its own
 * GameObject and keeps the found reference for later calls.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
namespace EVTATOR
{
public sealed class TeamVfxColorTarget : MonoBehaviour
{
    /// <summary>
    /// Apply writes both _BaseColor and _TintColor with the same colour, so a shader that uses
    /// either property name is tinted.
    /// </summary>
    public static readonly int BaseColorPropertyId =
        Shader.PropertyToID("_BaseColor");
    public static readonly int TintColorPropertyId =
        Shader.PropertyToID("_TintColor");
    [SerializeField]
    [Tooltip("Цветовая роль этого слоя: частично окрашенное ядро, насыщенный акцент или свет.")]
    private TeamVisualColorRole role = TeamVisualColorRole.Accent;
    [SerializeField]
    [Tooltip("Renderer слоя; если не задан, используется Renderer на этом GameObject.")]
    private Renderer targetRenderer;
    [SerializeField]
    [Tooltip("Light2D слоя; если не задан, используется Light2D на этом GameObject.")]
    private Light2D targetLight;
    private MaterialPropertyBlock propertyBlock;

    public TeamVisualColorRole Role => role;

    /// <summary>
    /// Each call reads the block already on the renderer and only replaces the two colour
    /// properties. The block object is created on first use and then reused.
    /// </summary>
    public void Apply(TeamVisualPalette palette)
    {
        Color color = palette.GetColor(role);
        if (targetRenderer == null)
        {
            targetRenderer = GetComponent<Renderer>();
        }
        if (targetRenderer != null)
        {
            propertyBlock ??= new MaterialPropertyBlock();
            targetRenderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetColor(BaseColorPropertyId, color);
            propertyBlock.SetColor(TintColorPropertyId, color);
            targetRenderer.SetPropertyBlock(propertyBlock);
        }

        if (targetLight == null)
        {
            targetLight = GetComponent<Light2D>();
        }
        // The light is passed on even when none was found on this GameObject.
        TeamLightBinding.Apply(targetLight, color);
    }
}
}
