/*
 * Stores the team presentation settings as a ScriptableObject asset and turns each team's colour
 * entry into a cached palette that callers look up by team id. A TeamId value of 1 selects the
 * first entry, and lookups outside the entry range fail with a white or default result. OnEnable
 * seeds four default teams when the list is empty and then builds the palette cache. OnValidate
 * rebuilds the cache and logs a warning when TryValidate rejects the settings. TeamSurfaceBinding
 * and TeamVfxBinding push the resolved colours onto renderers and tagged child layers.
 */
using UnityEngine;
using UnityEngine.Serialization;
namespace EVTATOR
{
/// <summary>
/// Each serialized setting below is exposed through a read-only property. The Min and Range
/// attributes only clamp values entered in the inspector, so TryValidate checks the same limits
/// again for values that arrive by other routes.
/// </summary>
[CreateAssetMenu(
    menuName = "EVTATOR/Presentation/Team Presentation",
    fileName = "TeamPresentation")]
public sealed class TeamPresentationDefinition : ScriptableObject
{
    /// <summary>
    /// Holds one colour entry per team, in team order: the entry at index 0 belongs to TeamId value
    /// 1. TryValidate rejects the asset unless there are at least four entries.
    /// </summary>
    [SerializeField]
	    private TeamPresentationEntry[] teams;
    [SerializeField, Min(0.01f)]
    private float minimumRadius = 0.1f;
	    [SerializeField]
	    private Material markerMaterial;
		    [SerializeField, Min(0.001f)]
		    private float lineThickness = 0.06f;
		    [SerializeField, Min(0.5f), Tooltip("Толщина границы safe zone базы на экране, в пикселях.")]
		    private float safeZoneThicknessPixels = 2.5f;
			    [SerializeField, Min(0f)]
			    private float localAccentInset = 0.1f;
		    [SerializeField, Min(0.001f)]
		    private float localAccentThickness = 0.035f;
		    [SerializeField, Range(12, 128)]
		    private int segmentCount = 64;
	    [SerializeField]
	    [Tooltip("Общий material кораблей и командных баз с поддержкой TeamMask.")]
	    private Material teamSurfaceMaterial;
	    [SerializeField]
	    [Tooltip("Общий additive material маленьких искр на критически повреждённом корпусе.")]
	    private Material damageSparkMaterial;
	    [SerializeField]
	    [Tooltip("Материал полупрозрачных секций предупреждающей ленты вокруг базы.")]
	    private Material baseWarningTapeMaterial;
		    [SerializeField]
		    [Tooltip("Client-only prefab маяка опасной зоны защитных дронов.")]
		    private GameObject baseDefenseBeaconPrefab;
		    [SerializeField, Min(0.5f)]
		    [Tooltip("Толщина предупреждающей ленты safe zone на экране, в пикселях.")]
		    private float baseWarningTapeThicknessPixels = 9f;
		    [SerializeField, Min(0.1f)]
		    [Tooltip("Максимальная желаемая длина одного отрезка плавной окружности, в мировых единицах.")]
		    private float baseWarningCurvePointSpacing = 0.8f;
		    [SerializeField, Min(0.25f)]
		    [Tooltip("Желаемая длина каждого полосатого края блока предупреждения, в мировых единицах.")]
		    private float baseWarningTapeSectionLength = 4f;
		    [SerializeField, Range(0.05f, 0.8f)]
		    [Tooltip("Доля пустого промежутка между соседними секциями ленты.")]
		    private float baseWarningTapeGapFraction = 0.45f;
			    /// <summary>
			    /// Values saved under the field name baseWarningLabelStep load into this field.
			    /// </summary>
			    [FormerlySerializedAs("baseWarningLabelStep")]
			    [SerializeField, Range(1, 8)]
			    [Tooltip("Минимальное количество составных блоков предупреждения вокруг базы.")]
			    private int baseWarningMinimumBlockCount = 3;
		    [SerializeField, Min(0.1f)]
		    [Tooltip("Размер world-space текста предупреждения в мировых единицах.")]
		    private float baseWarningLabelSize = 2.2f;
			    [FormerlySerializedAs("baseWarningLabelInset")]
			    [SerializeField, Min(0.25f)]
			    [Tooltip("Желаемая длина центральной плашки с надписью, в мировых единицах.")]
			    private float baseWarningLabelPanelLength = 10f;
		    [SerializeField, Range(0.01f, 1f)]
		    [Tooltip("Прозрачность лёгкого командного фона под белой надписью.")]
		    private float baseWarningBackgroundOpacity = 0.18f;
		    [SerializeField, Range(0.05f, 1f)]
		    [Tooltip("Прозрачность полосатых краёв предупреждающего блока.")]
		    private float baseWarningOpacity = 0.68f;
		    [SerializeField, Min(0.5f)]
		    [Tooltip("Желаемое расстояние между маяками опасной зоны в мировых единицах.")]
		    private float baseDefenseBeaconSpacing = 14f;
		    [SerializeField, Range(4, 64)]
		    [Tooltip("Минимальное количество маяков вокруг одной базы.")]
		    private int minimumBaseDefenseBeacons = 5;
		    [SerializeField, Range(4, 64)]
		    [Tooltip("Максимальное количество маяков вокруг одной базы.")]
		    private int maximumBaseDefenseBeacons = 14;
		    [SerializeField, Min(0f)]
		    [Tooltip("Минимальная яркость мигающего emission-слоя маяка.")]
		    private float baseDefenseBeaconMinimumLight = 0.25f;
		    [SerializeField, Min(0f)]
		    [Tooltip("Максимальная яркость мигающего emission-слоя маяка.")]
		    private float baseDefenseBeaconMaximumLight = 1.1f;
		    [SerializeField, Min(0.01f)]
		    [Tooltip("Скорость пульсации света маяка в циклах в секунду.")]
		    private float baseDefenseBeaconPulseSpeed = 1f;
		    [SerializeField, Min(0f)]
		    [Tooltip("Минимальная интенсивность emission маяка между вспышками.")]
		    private float baseDefenseBeaconMinimumEmission = 0.35f;
		    [SerializeField, Min(0f)]
		    [Tooltip("Максимальная интенсивность emission маяка в момент вспышки.")]
		    private float baseDefenseBeaconMaximumEmission = 3f;
		    /// <summary>
		    /// Bases draw at this sorting order and every other interaction category draws at
		    /// shipMarkerSortingOrder. TryValidate requires the ship value to be strictly greater,
		    /// so ship markers sort above base markers.
		    /// </summary>
		    [SerializeField]
		    private int backgroundMarkerSortingOrder = 1;
		    [SerializeField]
		    private int shipMarkerSortingOrder = 18;
		    [SerializeField, Min(1f)]
		    [Tooltip("Высота world-space ника на экране, в пикселях.")]
		    private float nicknameHeightPixels = 3f;
		    [SerializeField, Min(0f)]
		    [Tooltip("Отступ ника над верхней границей корабля, в пикселях.")]
		    private float nicknamePaddingPixels = 40f;
		    [SerializeField, Range(0.5f, 3f)]
		    [Tooltip("Толщина тёмной обводки ника, в пикселях.")]
		    private float nicknameOutlinePixels = 1f;
		    [SerializeField, Range(1f, 4f)]
		    [Tooltip("Толщина локального акцента под ником, в пикселях.")]
		    private float localAccentWidthPixels = 2f;
		    [SerializeField, Min(0f)]
		    [Tooltip("Запас до радиуса защиты вражеской базы, с которого краевой маркер предупреждает об опасности, в мировых единицах.")]
		    private float edgeDangerLeadDistance = 4f;
        /// <summary>
        /// Holds the palettes built from teams, one per entry at the same index. It is rebuilt
        /// whenever its length stops matching the teams array.
        /// </summary>
        private TeamVisualPalette[] paletteCache;

        public Material MarkerMaterial => markerMaterial;
        public Material TeamSurfaceMaterial => teamSurfaceMaterial;
        public Material DamageSparkMaterial => damageSparkMaterial;
        public float MinimumRadius => minimumRadius;
        public float LineThickness => lineThickness;
        public float SafeZoneThicknessPixels => safeZoneThicknessPixels;
        public float LocalAccentInset => localAccentInset;
        public float LocalAccentThickness => localAccentThickness;
        public int SegmentCount => segmentCount;
        public Material BaseWarningTapeMaterial => baseWarningTapeMaterial;
        public GameObject BaseDefenseBeaconPrefab => baseDefenseBeaconPrefab;
        public float BaseWarningTapeThicknessPixels => baseWarningTapeThicknessPixels;
        public float BaseWarningCurvePointSpacing => baseWarningCurvePointSpacing;
        public float BaseWarningTapeSectionLength => baseWarningTapeSectionLength;
        public float BaseWarningTapeGapFraction => baseWarningTapeGapFraction;
        public int BaseWarningMinimumBlockCount => baseWarningMinimumBlockCount;
        public float BaseWarningLabelSize => baseWarningLabelSize;
        public float BaseWarningLabelPanelLength => baseWarningLabelPanelLength;
        public float BaseWarningBackgroundOpacity => baseWarningBackgroundOpacity;
        public float BaseWarningOpacity => baseWarningOpacity;
        public float BaseDefenseBeaconSpacing => baseDefenseBeaconSpacing;
        public int MinimumBaseDefenseBeacons => minimumBaseDefenseBeacons;
        public int MaximumBaseDefenseBeacons => maximumBaseDefenseBeacons;
        public float BaseDefenseBeaconMinimumLight => baseDefenseBeaconMinimumLight;
        public float BaseDefenseBeaconMaximumLight => baseDefenseBeaconMaximumLight;
        public float BaseDefenseBeaconPulseSpeed => baseDefenseBeaconPulseSpeed;
        public float BaseDefenseBeaconMinimumEmission => baseDefenseBeaconMinimumEmission;
        public float BaseDefenseBeaconMaximumEmission => baseDefenseBeaconMaximumEmission;
        public float EdgeDangerLeadDistance => edgeDangerLeadDistance;
        public float NicknameHeightPixels => nicknameHeightPixels;
        public float NicknamePaddingPixels => nicknamePaddingPixels;
        public float NicknameOutlinePixels => nicknameOutlinePixels;
        public float LocalAccentWidthPixels => localAccentWidthPixels;

        /// <summary>
        /// Returns the palette's Surface colour for the team. An unknown team yields white and
        /// false, so callers that ignore the result still get a visible colour.
        /// </summary>
        public bool TryGetColor(TeamId team, out Color color)
        {
            if (!TryGetPalette(team, out TeamVisualPalette palette))
            {
                color = Color.white;
                return false;
            }
            color = palette.Surface;
            return true;
        }
        /// <summary>
        /// Calls EnsurePaletteCache first, so a lookup made before OnEnable, or after the teams
        /// array changed length, still finds a matching cache.
        /// </summary>
        public bool TryGetPalette(TeamId team, out TeamVisualPalette palette)
        {
            EnsurePaletteCache();
            // TeamId values start at 1. With four entries, value 4 gives index 3 and succeeds,
            // while values 0 and 5 give indices -1 and 4 and both fail.
            int index = team.Value - 1;
            if (index < 0 || index >= paletteCache.Length)
            {
                palette = default;
                return false;
            }
            palette = paletteCache[index];
            return true;
        }
        /// <summary>
        /// Works like TryGetColor but lets the palette pick the colour for the given role instead
        /// of always using Surface.
        /// </summary>
        public bool TryGetVisualColor(
            TeamId team,
            TeamVisualColorRole role,
            out Color color)
        {
            if (!TryGetPalette(team, out TeamVisualPalette palette))
            {
                color = Color.white;
                return false;
            }
            color = palette.GetColor(role);
            return true;
        }
		public int GetMarkerSortingOrder(InteractionCategory category)
		{
			return category == InteractionCategory.Base
				? backgroundMarkerSortingOrder
				: shipMarkerSortingOrder;
		}

	    /// <summary>
	    /// Returns false with a message naming the asset when the settings cannot drive the
	    /// markers. It returns true with a null error otherwise.
	    /// </summary>
	    public bool TryValidate(out string error)
	    {
		    // Rejects a missing array and any array with fewer than four entries before the field
		    // checks run.
		    if (teams == null || teams.Length < 4)
		    {
			    error = $"{name} requires at least four team presentation entries.";
			    return false;
		    }
	        // Every referenced material and the beacon prefab must be assigned, and each numeric
	        // setting must stay within its attribute limit. Each paired minimum and maximum must
	        // be ordered, for example at least 5 and at most 14 beacons. Ship sorting must sit
	        // above background sorting. Any single failure produces the same generic message.
	        if (markerMaterial == null ||
	            teamSurfaceMaterial == null ||
	            damageSparkMaterial == null ||
	            baseWarningTapeMaterial == null ||
	            baseDefenseBeaconPrefab == null ||
	            minimumRadius <= 0f ||
	            lineThickness <= 0f ||
	            safeZoneThicknessPixels < 0.5f ||
	            localAccentInset < 0f ||
	            localAccentThickness <= 0f ||
	            segmentCount < 12 ||
	            baseWarningTapeThicknessPixels < 0.5f ||
	            baseWarningCurvePointSpacing <= 0f ||
	            baseWarningTapeSectionLength <= 0f ||
	            baseWarningTapeGapFraction < 0.05f ||
	            baseWarningMinimumBlockCount < 1 ||
	            baseWarningLabelSize <= 0f ||
	            baseWarningLabelPanelLength <= 0f ||
	            baseWarningBackgroundOpacity <= 0f ||
	            baseWarningOpacity <= 0f ||
	            baseDefenseBeaconSpacing <= 0f ||
	            minimumBaseDefenseBeacons < 4 ||
	            maximumBaseDefenseBeacons < minimumBaseDefenseBeacons ||
	            baseDefenseBeaconMinimumLight < 0f ||
	            baseDefenseBeaconMaximumLight < baseDefenseBeaconMinimumLight ||
	            baseDefenseBeaconPulseSpeed <= 0f ||
	            baseDefenseBeaconMinimumEmission < 0f ||
	            baseDefenseBeaconMaximumEmission < baseDefenseBeaconMinimumEmission ||
	            nicknameHeightPixels <= 0f ||
	            nicknamePaddingPixels < 0f ||
	            nicknameOutlinePixels < 0.5f ||
	            localAccentWidthPixels < 1f ||
	            shipMarkerSortingOrder <= backgroundMarkerSortingOrder)
		    {
			    error = $"{name} contains invalid marker settings.";
			    return false;
		    }
		    error = null;
		    return true;
	    }

    /// <summary>
    /// Replaces the team list with four default colours and restores the numeric settings. It keeps
    /// the assigned material and prefab references and edgeDangerLeadDistance unchanged, and it
    /// does not rebuild paletteCache.
    /// </summary>
    public void ResetToDefaults()
    {
		        teams = new[]
		        {
                    new TeamPresentationEntry(new Color(0.20f, 0.65f, 1f, 1f)),
			            new TeamPresentationEntry(new Color(1f, 0.30f, 0.25f, 1f)),
			            new TeamPresentationEntry(new Color(0.30f, 0.90f, 0.45f, 1f)),
			            new TeamPresentationEntry(new Color(0.90f, 0.45f, 1f, 1f))
		        };
		        minimumRadius = 0.1f;
		        lineThickness = 0.06f;
            safeZoneThicknessPixels = 2.5f;
		        localAccentInset = 0.1f;
		        localAccentThickness = 0.035f;
		        segmentCount = 64;
            baseWarningTapeThicknessPixels = 9f;
		        baseWarningCurvePointSpacing = 0.8f;
		        baseWarningTapeSectionLength = 4f;
		        baseWarningTapeGapFraction = 0.45f;
		        baseWarningMinimumBlockCount = 3;
			        baseWarningLabelSize = 2.2f;
			        baseWarningLabelPanelLength = 10f;
			        baseWarningBackgroundOpacity = 0.18f;
			        baseWarningOpacity = 0.68f;
	            baseDefenseBeaconSpacing = 14f;
	            minimumBaseDefenseBeacons = 5;
	            maximumBaseDefenseBeacons = 14;
	            baseDefenseBeaconMinimumLight = 0.06f;
	            baseDefenseBeaconMaximumLight = 0.55f;
	            baseDefenseBeaconPulseSpeed = 1f;
	            baseDefenseBeaconMinimumEmission = 0.35f;
	            baseDefenseBeaconMaximumEmission = 3f;
		        backgroundMarkerSortingOrder = 1;
		        shipMarkerSortingOrder = 18;
		        nicknameHeightPixels = 3f;
		        nicknamePaddingPixels = 40f;
		        nicknameOutlinePixels = 1f;
		        localAccentWidthPixels = 2f;
	    }

    /// <summary>
    /// An empty or missing team list is replaced by the defaults before the cache is built, so
    /// lookups made right after loading have four teams to resolve.
    /// </summary>
    private void OnEnable()
    {
        if (teams == null || teams.Length == 0)
        {
            ResetToDefaults();
        }

        RebuildPaletteCache();
    }

    /// <summary>
    /// Compares only the lengths: a null cache, or one whose length differs from the team count (a
    /// null teams array counts as 0), triggers a rebuild. Colour changes that keep the count the
    /// same are not detected here.
    /// </summary>
    private void EnsurePaletteCache()
    {
        if (paletteCache == null ||
            paletteCache.Length != (teams?.Length ?? 0))
        {
            RebuildPaletteCache();
        }
    }

    /// <summary>
    /// Allocates a new array sized to the team count, which may be zero. Each entry's colour is
    /// converted through TeamVisualPalette.FromTeamColor at the matching index.
    /// </summary>
    private void RebuildPaletteCache()
    {
        int count = teams?.Length ?? 0;
        paletteCache = new TeamVisualPalette[count];
        for (int i = 0; i < count; i++)
        {
            paletteCache[i] = TeamVisualPalette.FromTeamColor(teams[i].Color);
        }
    }

    /// <summary>
    /// Uses the same TeamId-minus-one indexing as TryGetPalette, but reads the raw serialized entry
    /// instead of the cached palette.
    /// </summary>
    private bool TryGetEntry(TeamId team, out TeamPresentationEntry entry)
    {
        int index = team.Value - 1;
        if (teams == null || index < 0 || index >= teams.Length)
        {
            entry = default;
            return false;
        }

        entry = teams[index];
        return true;
    }

    /// <summary>
    /// Rebuilds the cache on every inspector edit so that colour changes are picked up even when
    /// the team count stays the same. An invalid configuration only logs a warning with the asset
    /// as context and is not rejected.
    /// </summary>
    private void OnValidate()
    {
        RebuildPaletteCache();
        if (!TryValidate(out string error))
        {
            Debug.LogWarning($"Team presentation is invalid: {error}", this);
        }
    }
}

/// <summary>
/// Serializable wrapper for one team's base colour; the palette for that team is derived from this
/// colour.
/// </summary>
[System.Serializable]
public struct TeamPresentationEntry
{
    [SerializeField] private Color color;

    public Color Color => color;

    public TeamPresentationEntry(Color color)
    {
        this.color = color;
    }
}

/// <summary>
/// Puts one shared material on a sprite renderer and sets the team colour per renderer through a
/// property block.
/// </summary>
public static class TeamSurfaceBinding
{
    /// <summary>
    /// The property id is looked up once and reused for every Apply call.
    /// </summary>
    public static readonly int TeamColorPropertyId =
        Shader.PropertyToID("_TeamColor");

    public static void Apply(
        SpriteRenderer renderer,
        Material sharedMaterial,
        Color teamColor,
        MaterialPropertyBlock propertyBlock)
    {
        // Any null argument turns the call into a no-op, and the renderer keeps its current
        // material.
        if (renderer == null ||
            sharedMaterial == null ||
            propertyBlock == null)
        {
            return;
        }

        renderer.sharedMaterial = sharedMaterial;
        // Reads the renderer's existing block into the caller's reusable block first, so other
        // per-renderer properties survive. Only _TeamColor is overwritten before the block is
        // written back.
        renderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor(TeamColorPropertyId, teamColor);
        renderer.SetPropertyBlock(propertyBlock);
    }
}
/// <summary>
/// Applies one palette to every TeamVfxColorTarget under the root.
/// </summary>
public static class TeamVfxBinding
{
    public static void Configure(GameObject root, TeamVisualPalette palette)
    {
        if (root == null)
        {
            return;
        }

        // The true argument includes inactive children, so layers that are switched off at that
        // moment are coloured as well.
        TeamVfxColorTarget[] targets =
            root.GetComponentsInChildren<TeamVfxColorTarget>(true);
        for (int i = 0; i < targets.Length; i++)
        {
            targets[i].Apply(palette);
        }
    }
}
}
