/*
 * Decides how teams and interaction categories relate. Team 0 on either side makes the pair
 * neutral, equal nonzero teams are allies, and other pairs are enemies. The contact, damage and
 * targeting checks each test a category bit against a mask taken from the config rule for a
 * category and relation.
 */
namespace EVTATOR
{
    public static class TeamInteractionPolicy
    {
        public static TeamRelation ResolveRelation(byte sourceTeam, byte targetTeam)
        {
            if (sourceTeam == 0 || targetTeam == 0)
            {
                return TeamRelation.Neutral;
            }

            return sourceTeam == targetTeam ? TeamRelation.Ally : TeamRelation.Enemy;
        }

        public static bool CanContact(
            InteractionRulesConfig rules,
            InteractionCategory first,
            InteractionCategory second,
            TeamRelation relation)
        {
            var secondMask = ToMask(second);
            var firstMask = ToMask(first);
            // Contact must be allowed both ways: each category's contact mask for the relation has
            // to include the other category's bit.
            return (rules.GetRule(first).GetContactMask(relation) & secondMask) != 0
                && (rules.GetRule(second).GetContactMask(relation) & firstMask) != 0;
        }

        public static bool CanDamage(
            InteractionRulesConfig rules,
            InteractionCategory source,
            InteractionCategory target,
            TeamRelation relation)
        {
            // Damage and targeting are one-way. Only the source's mask is consulted.
            return (rules.GetRule(source).GetDamageMask(relation) & ToMask(target)) != 0;
        }

        public static bool CanTarget(
            InteractionRulesConfig rules,
            InteractionCategory source,
            InteractionCategory target,
            TeamRelation relation)
        {
            return (rules.GetRule(source).GetTargetMask(relation) & ToMask(target)) != 0;
        }

        public static InteractionCategoryMask ToMask(InteractionCategory category)
        {
            var index = (int)category;
            // Only categories 0 to 6 map to a bit; category 3, for example, gives bit value 8. Any
            // other value maps to None.
            if (index < 0 || index >= 7)
            {
                return InteractionCategoryMask.None;
            }

            return (InteractionCategoryMask)(1u << index);
        }
    }
}
