/*
 * Turns ShipDefinition data and the weapon components in a ship's prefab into localized text and
 * numeric attribute presentations for ship and upgrade screens. Text builders append lines through
 * IUiTextResolver; when there is no resolver they fall back to the key in brackets. BuildAttribute
 * gives one metric and its formatted value per upgrade effect, scaled by an optional multiplier
 * callback. BuildComparison and BuildProgression turn two such metrics into percent text and bar
 * fills. Loadout figures come from scanning every WeaponAuthoring under the prefab, including
 * inactive children.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EVTATOR.UI;
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
  public static class ShipUpgradePresentationBuilder
  {
    /// <summary>
    /// In comparisons the current value is drawn at half the bar, so a candidate up to twice as
    /// large still fits. For example, a ratio of 1.5 gives a fill of 0.75.
    /// </summary>
    private const float LevelBaseFill = 0.5f;

    /// <summary>
    /// Builds the full text: name, description, base stats, then the loadout with the total DPS on
    /// its last line.
    /// </summary>
    public static string BuildDetails(ShipDefinition ship, IUiTextResolver resolver)
    {
      if (ship == null)
      {
        return Resolve(resolver, UiTextKey.CommonMissingValue);
      }

      var text = new StringBuilder(512);
      text.AppendLine(ResolveContent(resolver, ship, "name"));
      text.AppendLine(ResolveContent(resolver, ship, "description"));
      AppendBaseStats(text, ship, resolver);
      AppendLoadout(text, ship.Prefab, resolver);
      return text.ToString();
    }

    /// <summary>
    /// The base stat lines of BuildDetails alone: health, speed, acceleration, maneuverability,
    /// mass, contact damage and attraction range.
    /// </summary>
    public static string BuildBaseStats(ShipDefinition ship, IUiTextResolver resolver)
    {
      if (ship == null)
      {
        return Resolve(resolver, UiTextKey.CommonMissingValue);
      }

      var text = new StringBuilder(256);
      AppendBaseStats(text, ship, resolver);
      // Every stat line ends with a newline from AppendLine, and TrimEnd removes the last one.
      return text.ToString().TrimEnd();
    }

    /// <summary>
    /// The weapon loadout of BuildDetails alone, ending with the total DPS.
    /// </summary>
    public static string BuildLoadout(ShipDefinition ship, IUiTextResolver resolver)
    {
      if (ship == null)
      {
        return Resolve(resolver, UiTextKey.CommonMissingValue);
      }

      var text = new StringBuilder(256);
      AppendLoadout(text, ship.Prefab, resolver);
      // No trim is needed, because AppendLoadout writes its last line with Append.
      return text.ToString();
    }

    private static void AppendBaseStats(StringBuilder text, ShipDefinition ship, IUiTextResolver resolver)
    {
      // The "0.#" format keeps at most one decimal, so 12.34 prints as "12.3" and 5 prints as "5".
      // It uses the current culture.
      text.AppendLine(Resolve(resolver, UiTextKey.ShipHealthLineFormat, ship.MaximumHealth.ToString("0.#")));
      text.AppendLine(Resolve(resolver, UiTextKey.ShipSpeedLineFormat, ship.MaxSpeed.ToString("0.#")));
      text.AppendLine(Resolve(resolver, UiTextKey.ShipAccelerationLineFormat, ship.Acceleration.ToString("0.#")));
      text.AppendLine(Resolve(resolver, UiTextKey.ShipManeuverabilityLineFormat, ship.TurnSpeedDegrees.ToString("0.#")));
      text.AppendLine(Resolve(resolver, UiTextKey.ShipMassLineFormat, ship.CollisionMass.ToString("0.#")));
      text.AppendLine(Resolve(resolver, UiTextKey.ShipContactDamageLineFormat, ship.CollisionDamage.ToString("0.#")));
      text.AppendLine(Resolve(resolver, UiTextKey.ShipAttractionLineFormat, ship.ResourceAttractionRange.ToString("0.#")));
    }

    public static string BuildCombatSummary(ShipDefinition ship, IUiTextResolver resolver)
    {
      // A null multiplier makes ResolveMultiplier return 1, so the summary shows the ship's base
      // values.
      return BuildCombatSummary(ship, resolver, null);
    }

    public static string BuildCombatSummary(
      ShipDefinition ship,
      IUiTextResolver resolver,
      Func<PlayerUpgradeEffect, float> multiplier)
    {
      if (ship == null)
      {
        return Resolve(resolver, UiTextKey.CommonMissingValue);
      }

      ShipAttributePresentation health = BuildAttribute(ship, PlayerUpgradeEffect.HullDurability, multiplier);
      ShipAttributePresentation speed = BuildAttribute(ship, PlayerUpgradeEffect.EnginePower, multiplier);
      ShipAttributePresentation maneuverability = BuildAttribute(ship, PlayerUpgradeEffect.Maneuverability, multiplier);
      ShipAttributePresentation damage = BuildAttribute(ship, PlayerUpgradeEffect.WeaponDamage, multiplier);
      var text = new StringBuilder(128);
      text.AppendLine(ResolveContent(resolver, ship, "name"));
      text.AppendLine(Resolve(resolver, UiTextKey.ShipCombatPrimaryFormat, health.Metric.ToString("0.#"), speed.Metric.ToString("0.#")));
      // Uses Append, so the summary ends without a trailing newline.
      text.Append(Resolve(resolver, UiTextKey.ShipCombatSecondaryFormat, maneuverability.Metric.ToString("0.#"), damage.Metric.ToString("0.#")));
      return text.ToString();
    }

    public static string BuildCompactCombatStats(
      ShipDefinition ship,
      IUiTextResolver resolver,
      Func<PlayerUpgradeEffect, float> multiplier)
    {
      if (ship == null)
      {
        return Resolve(resolver, UiTextKey.CommonMissingValue);
      }

      ShipAttributePresentation hp = BuildAttribute(ship, PlayerUpgradeEffect.HullDurability, multiplier);
      ShipAttributePresentation speed = BuildAttribute(ship, PlayerUpgradeEffect.EnginePower, multiplier);
      ShipAttributePresentation damage = BuildAttribute(ship, PlayerUpgradeEffect.WeaponDamage, multiplier);
      return Resolve(
        resolver,
        UiTextKey.ShipCombatCompactFormat,
        hp.Metric.ToString("0"),
        speed.Metric.ToString("0.#"),
        damage.Metric.ToString("0.#"));
    }

    public static float CalculateBaseDps(WeaponDefinition definition, int mountCount)
    {
      // A missing definition or a mount count of zero or less yields 0 DPS.
      if (definition == null || mountCount <= 0)
      {
        return 0f;
      }
      switch (definition.FireEffect)
      {
        // Kinetic DPS is damage divided by the interval, times the mounts. For example, 10 damage
        // every 0.25 s on 2 mounts gives 80. An interval of zero or less falls through to the
        // default case and gives 0, so there is no division by zero.
        case KineticFireEffectDefinition kinetic when kinetic.FireInterval > 0f:
          return kinetic.ProjectileDamage / kinetic.FireInterval * mountCount;
        case ContinuousLaserEffectDefinition laser:
          return laser.DamagePerSecond * mountCount;
        default:
          return 0f;
      }
    }

    public static ShipAttributePresentation BuildAttribute(
      ShipDefinition ship,
      PlayerUpgradeEffect effect,
      Func<PlayerUpgradeEffect, float> multiplier)
    {
      if (ship == null)
      {
        return new ShipAttributePresentation(0f, "—");
      }

      // Regeneration is a percentage of maximum health, so it also needs the hull multiplier. For
      // example, 200 HP × 1.5 × 2 %/s × 1 / 100 gives 6 HP/s.
      float shipMultiplier = ResolveMultiplier(multiplier, PlayerUpgradeEffect.HullDurability);
      float effectMultiplier = ResolveMultiplier(multiplier, effect);
      switch (effect)
      {
        case PlayerUpgradeEffect.HullDurability:
          // Health is rounded to a whole number before formatting, so the metric and the text
          // agree.
          return Format(Mathf.Round(ship.MaximumHealth * effectMultiplier), "HP");
        case PlayerUpgradeEffect.EnginePower:
          return Format(ship.MaxSpeed * effectMultiplier, "u/s");
        case PlayerUpgradeEffect.Maneuverability:
          return Format(ship.TurnSpeedDegrees * effectMultiplier, "°/s");
        case PlayerUpgradeEffect.WeaponDamage:
          // Weapon damage is the sum of the base DPS of every mount, times the multiplier.
          return BuildDamageAttribute(ship.Prefab, effectMultiplier);
        case PlayerUpgradeEffect.FireRate:
          return BuildFireRateAttribute(ship.Prefab, effectMultiplier);
        case PlayerUpgradeEffect.ProjectileSpeed:
          // The projectile speed upgrade is shown as the loadout's speed and range figures.
          return BuildRangeAttribute(ship.Prefab, effectMultiplier);
        case PlayerUpgradeEffect.Regeneration:
          return Format(
            ship.MaximumHealth * shipMultiplier * ship.RegenerationPercentPerSecond * effectMultiplier / 100f,
            "HP/s");
        default:
          return new ShipAttributePresentation(0f, "—");
      }
    }

    public static ShipAttributeComparisonPresentation BuildComparison(
      in ShipAttributePresentation current,
      in ShipAttributePresentation candidate)
    {
      // With a current value near zero no ratio can be formed. A positive candidate then shows
      // +100% and a full bar, and anything else shows 0% with both bars empty.
      if (current.Metric <= 0.001f)
      {
        float fallbackFill = candidate.Metric > 0.001f ? 1f : 0f;
        int zeroBasePercent = candidate.Metric > 0.001f ? 100 : 0;
        return new ShipAttributeComparisonPresentation(
          current.Value,
          $"{candidate.Value}\n{zeroBasePercent:+0;-0;0}%",
          0f,
          fallbackFill);
      }

      // For example, current 100 and candidate 130 give a ratio of 1.3, the text "+30%" and fills
      // of 0.5 and 0.65. A candidate of 250 gives "+150%", and its fill is clamped to 1. The
      // format "+0;-0;0" always prints the sign.
      float ratio = Mathf.Max(0f, candidate.Metric / current.Metric);
      int percent = Mathf.RoundToInt((ratio - 1f) * 100f);
      return new ShipAttributeComparisonPresentation(
        current.Value,
        $"{candidate.Value}\n{percent:+0;-0;0}%",
        LevelBaseFill,
        Mathf.Clamp01(LevelBaseFill * ratio));
    }

    public static ShipAttributeComparisonPresentation BuildProgression(
      in ShipAttributePresentation current,
      in ShipAttributePresentation next,
      float maximumMetric)
    {
      // The percent text is taken from the comparison, but both fills are recomputed against a
      // shared maximum. The scale is floored at 0.001 to avoid dividing by zero.
      ShipAttributeComparisonPresentation comparison = BuildComparison(current, next);
      float scale = Mathf.Max(0.001f, maximumMetric);
      return new ShipAttributeComparisonPresentation(
        current.Value,
        comparison.CandidateValue,
        Mathf.Clamp01(current.Metric / scale),
        Mathf.Clamp01(next.Metric / scale));
    }

    private static ShipAttributePresentation BuildDamageAttribute(GameObject prefab, float multiplier)
    {
      return Format(CalculateLoadoutDps(prefab) * multiplier, "DPS");
    }

    private static ShipAttributePresentation BuildFireRateAttribute(GameObject prefab, float multiplier)
    {
      LoadoutMeasures measures = MeasureLoadout(prefab);
      float kineticThroughput = measures.KineticShotsPerSecond * multiplier;
      // This is the average ramp time per laser, shortened by the upgrade. For example, two lasers
      // with ramps of 1 s and 2 s average 1.5 s, and a multiplier of 1.5 brings that down to 1 s.
      float laserRamp = measures.LaserMounts > 0
        ? measures.LaserRampSeconds / measures.LaserMounts / multiplier
        : 0f;
      // The metric adds kinetic shots per second to lasers per second of ramp; two lasers with a 1
      // s ramp add 2. The ramp is floored at 0.01 so the division stays finite.
      float metric = kineticThroughput
        + (measures.LaserMounts > 0 ? measures.LaserMounts / Mathf.Max(0.01f, laserRamp) : 0f);
      // When the loadout has both kinds of weapon, both figures are shown, joined by a dot;
      // otherwise only the figure for the kind present.
      string value = measures.KineticMounts > 0 && measures.LaserMounts > 0
        ? $"{kineticThroughput:0.#}/s · {laserRamp:0.#} s"
        : measures.LaserMounts > 0
          ? $"{laserRamp:0.#} s"
          : $"{kineticThroughput:0.#}/s";
      return new ShipAttributePresentation(metric, value);
    }

    private static ShipAttributePresentation BuildRangeAttribute(GameObject prefab, float multiplier)
    {
      LoadoutMeasures measures = MeasureLoadout(prefab);
      // Uses the average projectile speed and the average laser reach, each scaled by the
      // multiplier. The metric simply adds the two, even though their units differ.
      float projectileRange = measures.KineticMounts > 0
        ? measures.KineticSpeed / measures.KineticMounts * multiplier
        : 0f;
      float laserRange = measures.LaserMounts > 0
        ? measures.LaserRange / measures.LaserMounts * multiplier
        : 0f;
      float metric = projectileRange + laserRange;
      string value = measures.KineticMounts > 0 && measures.LaserMounts > 0
        ? $"{projectileRange:0.#} u/s · {laserRange:0.#} u"
        : measures.LaserMounts > 0
          ? $"{laserRange:0.#} u"
          : $"{projectileRange:0.#} u/s";
      return new ShipAttributePresentation(metric, value);
    }

    /// <summary>
    /// Mounts with no definition, kinetic effects with an interval of zero or less, and other
    /// effect types add nothing. The result is a set of sums, and callers divide by the mount
    /// counts to get averages.
    /// </summary>
    private static LoadoutMeasures MeasureLoadout(GameObject prefab)
    {
      var measures = new LoadoutMeasures();
      if (prefab == null)
      {
        return measures;
      }

      WeaponAuthoring[] mounts = prefab.GetComponentsInChildren<WeaponAuthoring>(true);
      for (int index = 0; index < mounts.Length; index++)
      {
        switch (mounts[index].Definition?.FireEffect)
        {
          case KineticFireEffectDefinition kinetic when kinetic.FireInterval > 0f:
            measures.KineticMounts++;
            measures.KineticShotsPerSecond += 1f / kinetic.FireInterval;
            measures.KineticSpeed += kinetic.ProjectileSpeed;
            break;
          case ContinuousLaserEffectDefinition laser:
            measures.LaserMounts++;
            measures.LaserRampSeconds += laser.ContactRampDuration;
            measures.LaserRange += laser.MaximumRange;
            break;
        }
      }
      return measures;
    }

    private static ShipAttributePresentation Format(float value, string unit)
    {
      return new ShipAttributePresentation(value, $"{value:0.#} {unit}");
    }

    private static float ResolveMultiplier(Func<PlayerUpgradeEffect, float> multiplier, PlayerUpgradeEffect effect)
    {
      // A null callback gives 1. The result is floored at 0.0001 so BuildFireRateAttribute never
      // divides by zero and the scaled values cannot go negative.
      return Mathf.Max(0.0001f, multiplier?.Invoke(effect) ?? 1f);
    }

    private static void AppendLoadout(StringBuilder text, GameObject prefab, IUiTextResolver resolver)
    {
      text.AppendLine(Resolve(resolver, UiTextKey.ShipLoadoutTitle));
      if (prefab == null)
      {
        text.AppendLine(Resolve(resolver, UiTextKey.CommonMissingValue));
        return;
      }

      WeaponAuthoring[] mounts = prefab.GetComponentsInChildren<WeaponAuthoring>(true);
      // Groups mounts by definition, so three mounts sharing one weapon produce a single line with
      // a count of 3.
      var summaries = new Dictionary<WeaponDefinition, int>();
      for (int index = 0; index < mounts.Length; index++)
      {
        WeaponDefinition definition = mounts[index].Definition;
        if (definition == null)
        {
          continue;
        }
        summaries.TryGetValue(definition, out int count);
        summaries[definition] = count + 1;
      }

      float totalDps = 0f;
      foreach (KeyValuePair<WeaponDefinition, int> pair in summaries)
      {
        WeaponDefinition definition = pair.Key;
        int count = pair.Value;
        totalDps += CalculateBaseDps(definition, count);
        text.Append(Resolve(
          resolver,
          UiTextKey.ShipWeaponMountFormat,
          count,
          ResolveWeaponName(resolver, definition),
          GetAimingLabel(definition, resolver)));
        // The effect line is appended right after the mount text, which is written without its own
        // newline.
        AppendFireEffect(text, definition.FireEffect, resolver);
      }

      // When no mount has a definition, a missing-value line stands in for the list before the
      // total.
      if (summaries.Count == 0)
      {
        text.AppendLine(Resolve(resolver, UiTextKey.CommonMissingValue));
      }
      text.Append(Resolve(resolver, UiTextKey.ShipTotalDpsFormat, totalDps.ToString("0.#")));
    }

    private static float CalculateLoadoutDps(GameObject prefab)
    {
      if (prefab == null)
      {
        return 0f;
      }
      float totalDps = 0f;
      WeaponAuthoring[] mounts = prefab.GetComponentsInChildren<WeaponAuthoring>(true);
      for (int index = 0; index < mounts.Length; index++)
      {
        // Each mount counts once; a null definition adds 0.
        totalDps += CalculateBaseDps(mounts[index].Definition, 1);
      }
      return totalDps;
    }

    private static string GetAimingLabel(WeaponDefinition weapon, IUiTextResolver resolver)
    {
      UiTextKey key = weapon.MountMode == WeaponMountMode.Turret
        ? UiTextKey.ShipAimingTurret
        : UiTextKey.ShipAimingCourse;
      return Resolve(resolver, key);
    }

    private static void AppendFireEffect(StringBuilder text, WeaponFireEffectDefinition effect, IUiTextResolver resolver)
    {
      switch (effect)
      {
        case KineticFireEffectDefinition kinetic:
          // Range is speed times lifetime; for example, 40 u/s over 1.5 s gives 60 u.
          float range = kinetic.ProjectileSpeed * kinetic.ProjectileLifetime;
          text.AppendLine(Resolve(
            resolver,
            UiTextKey.ShipKineticEffectFormat,
            kinetic.ProjectileDamage.ToString("0.#"),
            (1f / kinetic.FireInterval).ToString("0.#"),
            kinetic.ProjectileSpeed.ToString("0.#"),
            range.ToString("0.#")));
          break;
        case ContinuousLaserEffectDefinition laser:
          text.AppendLine(Resolve(
            resolver,
            UiTextKey.ShipLaserEffectFormat,
            laser.DamagePerSecond.ToString("0.#"),
            laser.MaximumRange.ToString("0.#"),
            laser.ContactRampDuration.ToString("0.#")));
          break;
        default:
          text.AppendLine(Resolve(resolver, UiTextKey.ShipEffectMissing));
          break;
      }
    }

    private static string Resolve(IUiTextResolver resolver, UiTextKey key, params object[] arguments)
    {
      return resolver != null ? resolver.Resolve(key, arguments) : $"[{key}]";
    }

    private static string ResolveContent(IUiTextResolver resolver, ShipDefinition ship, string suffix)
    {
      string key = $"{ship.StableId}.{suffix}";
      // The content key is the stable id plus a suffix. The bracketed key is shown when the
      // resolver is null or returns null.
      return resolver?.ResolveContent(key) ?? $"[{key}]";
    }

    private static string ResolveWeaponName(IUiTextResolver resolver, WeaponDefinition weapon)
    {
      string key = $"{weapon.StableId}.name";
      return resolver?.ResolveContent(key) ?? $"[{key}]";
    }

    /// <summary>
    /// Running sums collected by MeasureLoadout; callers divide them by the mount counts to get
    /// averages.
    /// </summary>
    private struct LoadoutMeasures
    {
      public int KineticMounts;
      public int LaserMounts;
      public float KineticShotsPerSecond;
      public float KineticSpeed;
      public float LaserRampSeconds;
      public float LaserRange;
    }
  }
}
