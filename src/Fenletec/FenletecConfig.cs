/*
 * Read-only records holding the parsed game settings: per-level data, upgrade tables, and per-type
 * enemy health and damage, which ConfigManager fills and enemies read when they wake.
 */
namespace Fenletec
{

    //Data Model
    public struct FenletecConfig {
        /// <summary>
        /// Readonly fixes the array references, not their contents. A default FenletecConfig has
        /// null arrays, and LevelProgressBar checks for that before reading levels.
        /// </summary>
        public readonly FenletecLevel[] levels;
        /// <summary>
        /// Indexed by shield upgrade level; the upgrade screen treats Length - 1 as the highest
        /// level.
        /// </summary>
        public readonly int[] wallHealthUpgrades;
        public readonly float[] fireballDamageValues;
        public readonly EnemyHealth enemyHealth;
        public readonly EnemyDamage enemyDamage;
        public FenletecConfig(FenletecLevel[] levels, int[] wallHealthUpgrades, float[] fireballDamageValues, EnemyHealth enemyHealth, EnemyDamage enemyDamage) {
            this.levels = levels;
            this.wallHealthUpgrades = wallHealthUpgrades;
            this.fireballDamageValues = fireballDamageValues;
            this.enemyHealth = enemyHealth;
            this.enemyDamage = enemyDamage;
        }
        
    }
    
    public struct EnemyHealth {
        public readonly int shooter;
        public readonly int tough;
        public readonly int exploder;
        public readonly int normal;
        public EnemyHealth(int shooter, int tough, int exploder, int normal) {
            this.shooter = shooter;
            this.tough = tough;
            this.exploder = exploder;
            this.normal = normal;
        }
    }
    
    public struct EnemyDamage {
        public readonly int explode;
        public readonly int explodeWall;
        public readonly int bullet;
        public readonly int wall;
        /// <summary>
        /// Parameters are positional; ConfigManager passes the JSON "reachWall" value as wall.
        /// </summary>
        public EnemyDamage(int explode, int explodeWall, int bullet, int wall) {
            this.explode = explode;
            this.explodeWall = explodeWall;
            this.bullet = bullet;
            this.wall = wall;
        }
    }
}
