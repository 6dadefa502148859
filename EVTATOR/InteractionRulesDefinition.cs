/*
 * Holds one editable interaction rule per category as a Unity asset and turns the rules into a
 * runtime InteractionRulesConfig. TryValidate requires exactly seven entries with distinct,
 * in-range categories and masks that use only known bits. It then builds the runtime config and
 * checks that physical contact is symmetric for every category pair and team relation. OnEnable
 * fills an empty asset with the runtime defaults through ResetToDefaults, and OnValidate logs any
 * validation error as a warning rather than blocking the edit.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Interaction Rules", fileName = "InteractionRules")]
    public sealed class InteractionRulesDefinition : ScriptableObject
    {
        /// <summary>
        /// Must equal the number of InteractionCategory values handled in BuildRuntime; the length
        /// check, the seen array and ResetToDefaults are all sized by it.
        /// </summary>
        private const int CategoryCount = 7;

        /// <summary>
        /// Entry order is free, but each category must appear once, because the runtime config is
        /// filled by each entry's category rather than its position.
        /// </summary>
        [SerializeField] private RuleEntry[] rules;

        public bool TryValidate(out string error)
        {
            if (rules == null || rules.Length != CategoryCount)
            {
                error = name + " must contain exactly one rule for every interaction category.";
                return false;
            }

            // Marks each category once it is seen; an entry whose category casts outside 0..6 or
            // repeats fails here. Together with the length check, this means every category
            // appears exactly once.
            var seen = new bool[CategoryCount];
            for (var index = 0; index < rules.Length; index++)
            {
                var category = (int)rules[index].Category;
                if (category < 0 || category >= seen.Length || seen[category])
                {
                    error = name + " contains an unknown or duplicate interaction category.";
                    return false;
                }

                if (!rules[index].HasValidMasks)
                {
                    error = $"{name} contains unknown interaction mask bits for {rules[index].Category}.";
                    return false;
                }

                seen[category] = true;
            }

            // Symmetry is tested on the config that BuildRuntime produces, so it checks the same
            // per-category rule lookup that callers receive.
            var config = BuildRuntime();
            for (var left = 0; left < CategoryCount; left++)
            {
                // Starting right at left covers each unordered pair once, including each category
                // paired with itself.
                for (var right = left; right < CategoryCount; right++)
                {
                    var leftCategory = (InteractionCategory)left;
                    var rightCategory = (InteractionCategory)right;
                    foreach (TeamRelation relation in Enum.GetValues(typeof(TeamRelation)))
                    {
                        // Each side asks whether its contact mask contains the other side's
                        // category bit. For example, for Ship/Asteroid under one relation, Ship's
                        // rule must include Asteroid exactly when Asteroid's rule includes Ship.
                        var leftMask = TeamInteractionPolicy.ToMask(rightCategory);
                        var rightMask = TeamInteractionPolicy.ToMask(leftCategory);

                        var leftToRight = (config.GetRule(leftCategory).GetContactMask(relation) & leftMask) != 0;
                        var rightToLeft = (config.GetRule(rightCategory).GetContactMask(relation) & rightMask) != 0;
                        // Damage and target masks are not compared, so they may be one-sided; only
                        // contact must agree in both directions.
                        if (leftToRight != rightToLeft)
                        {
                            error = $"{name} physical contact must be symmetric for {leftCategory}/{rightCategory} ({relation}).";
                            return false;
                        }
                    }
                }
            }

            error = null;
            return true;
        }

        public InteractionRulesConfig BuildRuntime()
        {
            var config = new InteractionRulesConfig();
            // A null array yields the default-constructed config instead of failing. Entries whose
            // category falls outside the switch are skipped, and a duplicate category overwrites
            // the earlier entry.
            if (rules == null)
            {
                return config;
            }

            for (var index = 0; index < rules.Length; index++)
            {
                var rule = rules[index].ToRuntime();
                switch (rules[index].Category)
                {
                    case InteractionCategory.Ship: config.Ship = rule; break;
                    case InteractionCategory.Asteroid: config.Asteroid = rule; break;
                    case InteractionCategory.Projectile: config.Projectile = rule; break;
                    case InteractionCategory.Base: config.Base = rule; break;
                    case InteractionCategory.Turret: config.Turret = rule; break;
                    case InteractionCategory.Drone: config.Drone = rule; break;
                    case InteractionCategory.Debris: config.Debris = rule; break;
                }
            }

            return config;
        }

        public void ResetToDefaults()
        {
            var defaults = InteractionRulesConfig.CreateDefault();
            // Rebuilds the array in category order, with index i holding category i, and discards
            // any existing entries.
            rules = new RuleEntry[CategoryCount];
            for (var index = 0; index < rules.Length; index++)
            {
                var category = (InteractionCategory)index;
                rules[index] = RuleEntry.FromRuntime(category, defaults.GetRule(category));
            }
        }

        private void OnEnable()
        {
            // Only an absent or empty array is replaced; a partial or invalid one is kept as is
            // and left to OnValidate's warning.
            if (rules == null || rules.Length == 0)
            {
                ResetToDefaults();
            }
        }

        private void OnValidate()
        {
            // Invalid data is only reported, not corrected, so the asset can still be saved in an
            // invalid state.
            if (!TryValidate(out var error))
            {
                Debug.LogWarning("Interaction rules are invalid: " + error, this);
            }
        }

        /// <summary>
        /// Serializable form of one category's nine masks: contact, damage and target, each split
        /// by neutral, allied and enemy relation. ToRuntime and FromRuntime copy them field for
        /// field.
        /// </summary>
        [Serializable]
        private struct RuleEntry
        {
            [SerializeField] private InteractionCategory category;
            [SerializeField] private InteractionCategoryMask contactNeutral;
            [SerializeField] private InteractionCategoryMask contactAllies;
            [SerializeField] private InteractionCategoryMask contactEnemies;
            [SerializeField] private InteractionCategoryMask damageNeutral;
            [SerializeField] private InteractionCategoryMask damageAllies;
            [SerializeField] private InteractionCategoryMask damageEnemies;
            [SerializeField] private InteractionCategoryMask targetNeutral;
            [SerializeField] private InteractionCategoryMask targetAllies;
            [SerializeField] private InteractionCategoryMask targetEnemies;

            public InteractionCategory Category => category;

            public bool HasValidMasks =>
                HasOnlyKnownBits(contactNeutral) &&
                HasOnlyKnownBits(contactAllies) &&
                HasOnlyKnownBits(contactEnemies) &&
                HasOnlyKnownBits(damageNeutral) &&
                HasOnlyKnownBits(damageAllies) &&
                HasOnlyKnownBits(damageEnemies) &&
                HasOnlyKnownBits(targetNeutral) &&
                HasOnlyKnownBits(targetAllies) &&
                HasOnlyKnownBits(targetEnemies);

            public InteractionRule ToRuntime()
            {
                return new InteractionRule
                {
                    ContactNeutral = contactNeutral,
                    ContactAllies = contactAllies,
                    ContactEnemies = contactEnemies,
                    DamageNeutral = damageNeutral,
                    DamageAllies = damageAllies,
                    DamageEnemies = damageEnemies,
                    TargetNeutral = targetNeutral,
                    TargetAllies = targetAllies,
                    TargetEnemies = targetEnemies
                };
            }

            public static RuleEntry FromRuntime(InteractionCategory category, InteractionRule rule)
            {
                return new RuleEntry
                {
                    category = category,
                    contactNeutral = rule.ContactNeutral,
                    contactAllies = rule.ContactAllies,
                    contactEnemies = rule.ContactEnemies,
                    damageNeutral = rule.DamageNeutral,
                    damageAllies = rule.DamageAllies,
                    damageEnemies = rule.DamageEnemies,
                    targetNeutral = rule.TargetNeutral,
                    targetAllies = rule.TargetAllies,
                    targetEnemies = rule.TargetEnemies
                };
            }

            private static bool HasOnlyKnownBits(InteractionCategoryMask mask)
            {
                // Rejects any bit above the low seven, matching CategoryCount; for example, a mask
                // value of 0x80 fails while 0x41 passes.
                return ((int)mask & ~0x7F) == 0;
            }
        }
    }
}
