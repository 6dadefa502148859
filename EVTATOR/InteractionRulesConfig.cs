/*
 * Holds the per-category tables that decide which categories may touch, damage or target each
 * other. InteractionRulesConfig keeps one InteractionRule per category. Each rule holds a contact,
 * damage and target mask for neutral, allied and enemy relations. Callers pick a rule by category,
 * then a mask by relation, and CreateDefault builds the starting tables.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct InteractionRule
    {
        public InteractionCategoryMask ContactNeutral, ContactAllies, ContactEnemies;
        public InteractionCategoryMask DamageNeutral, DamageAllies, DamageEnemies;
        public InteractionCategoryMask TargetNeutral, TargetAllies, TargetEnemies;
        /// <summary>
        /// Any relation other than Ally or Enemy reads the neutral mask.
        /// </summary>
        public InteractionCategoryMask GetContactMask(TeamRelation relation) => relation switch
        {
            TeamRelation.Ally => ContactAllies,
            TeamRelation.Enemy => ContactEnemies,
            _ => ContactNeutral
        };
        public InteractionCategoryMask GetDamageMask(TeamRelation relation) => relation switch
        {
            TeamRelation.Ally => DamageAllies,
            TeamRelation.Enemy => DamageEnemies,
            _ => DamageNeutral
        };
        public InteractionCategoryMask GetTargetMask(TeamRelation relation) => relation switch
        {
            TeamRelation.Ally => TargetAllies,
            TeamRelation.Enemy => TargetEnemies,
            _ => TargetNeutral
        };
    }
    public struct InteractionRulesConfig : IComponentData
    {
        public InteractionRule Ship, Asteroid, Projectile, Base, Turret, Drone, Debris;
        /// <summary>
        /// A category not listed here returns a default rule whose masks are all zero.
        /// </summary>
        public InteractionRule GetRule(InteractionCategory category) => category switch
        {
            InteractionCategory.Ship => Ship,
            InteractionCategory.Asteroid => Asteroid,
            InteractionCategory.Projectile => Projectile,
            InteractionCategory.Base => Base,
            InteractionCategory.Turret => Turret,
            InteractionCategory.Drone => Drone,
            InteractionCategory.Debris => Debris,
            _ => default
        };
        public static InteractionRulesConfig CreateDefault()
        {
            // Ships touch neutral asteroids and debris and enemy ships. Ship rules set no ally
            // masks.
            InteractionRule ship = new InteractionRule
            {
                ContactNeutral = InteractionCategoryMask.Asteroid | InteractionCategoryMask.Debris,
                ContactEnemies = InteractionCategoryMask.Ship,
                DamageNeutral = InteractionCategoryMask.Asteroid,
                DamageEnemies = InteractionCategoryMask.Ship,
                TargetNeutral = InteractionCategoryMask.Asteroid,
                TargetEnemies = InteractionCategoryMask.Ship
            };
            // Asteroids use this rule: contact with ships, asteroids and debris, and damage to
            // ships and asteroids, all under the neutral relation only.
            InteractionRule neutralCollider = new InteractionRule
            {
                ContactNeutral = InteractionCategoryMask.Ship | InteractionCategoryMask.Asteroid |
                    InteractionCategoryMask.Debris,
                DamageNeutral = InteractionCategoryMask.Ship | InteractionCategoryMask.Asteroid
            };
            // Projectiles have only damage masks: neutral asteroids and debris, and enemy ships.
            InteractionRule projectile = new InteractionRule
            {
                DamageNeutral = InteractionCategoryMask.Asteroid | InteractionCategoryMask.Debris,
                DamageEnemies = InteractionCategoryMask.Ship
            };
            InteractionRule defense = new InteractionRule
            {
                TargetEnemies = InteractionCategoryMask.Ship
            };
            InteractionRule drone = new InteractionRule
            {
                TargetEnemies = InteractionCategoryMask.Ship
            };
            // Debris has only neutral contact masks and damages or targets nothing.
            InteractionRule debris = new InteractionRule
            {
                ContactNeutral = InteractionCategoryMask.Ship | InteractionCategoryMask.Asteroid |
                    InteractionCategoryMask.Debris
            };
            // Bases get an empty rule, while turrets and drones only target enemy ships.
            return new InteractionRulesConfig
            {
                Ship = ship,
                Asteroid = neutralCollider,
                Projectile = projectile,
                Base = new InteractionRule(),
                Turret = defense,
                Drone = drone,
                Debris = debris
            };
        }
    }
}
