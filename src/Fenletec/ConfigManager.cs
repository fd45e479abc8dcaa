/*
 * Builds the game's FenletecConfig from one JSON text fetched from AssetBundleLibrary under the
 * name "fenletec-levels". GetConfig parses the text once and passes the root node to the level and
 * upgrade helpers, which each read their own key. The enemy health and damage helpers receive
 * sub-objects that GetConfig has already selected. Each array helper sizes its result to the JSON
 * array's count, so list length in the file sets how many levels or upgrade steps exist.
 */
using SimpleJSON;

namespace Fenletec
{
    public class ConfigManager
    {
       public FenletecConfig GetConfig() {
            JSONNode jsonAll = JSON.Parse(AssetBundleLibrary.Instance.GetConfigText("fenletec-levels"));

            // Arguments are positional and must match the FenletecConfig constructor order:
            // levels, wall upgrades, fireball damage, health, then damage.
            return new FenletecConfig(ParseLevels(jsonAll), ParseWallUpgrades(jsonAll), ParseFireballUpgrades(jsonAll), ParseHealth(jsonAll["enemyHealth"]), ParseDamage(jsonAll["enemyDamage"]));
        }

        FenletecLevel[] ParseLevels(JSONNode json) {
            var levelArray = json["levels"].AsArray;
            var levelResults = new FenletecLevel[levelArray.Count];
            for (var i = 0; i < levelArray.Count; i++) {
                // Each entry is passed whole to the FenletecLevel constructor, which reads its own
                // fields.
                var level = new FenletecLevel(levelArray[i]);
                levelResults[i] = level;
            }
            return levelResults;
        }

        int[] ParseWallUpgrades(JSONNode json) {
            var levelArray = json["WallHealthUpgrades"].AsArray;
            var results = new int[levelArray.Count];
            for (var i = 0; i < levelArray.Count; i++) {
                var value = levelArray[i];
                results[i] = value.AsInt;
            }
            return results;
        }

        float[] ParseFireballUpgrades(JSONNode json) {
            var levelArray = json["fireballDamage"].AsArray;
            var results = new float[levelArray.Count];
            for (var i = 0; i < levelArray.Count; i++) {
                var value = levelArray[i];
                results[i] = value.AsFloat;
            }
            return results;
        }

        EnemyHealth ParseHealth(JSONNode json) {
            return new EnemyHealth(
                json["shooter"].AsInt,
                json["tough"].AsInt,
                json["exploder"].AsInt,
                json["normal"].AsInt
            );
        }

        EnemyDamage ParseDamage(JSONNode json) {
            // The JSON key "reachWall" fills the EnemyDamage field named wall, which Tile uses as
            // the damage an enemy deals on reaching the wall.
            return new EnemyDamage(
                json["explode"].AsInt,
                json["explodeWall"].AsInt,
                json["bullet"].AsInt,
                json["reachWall"].AsInt
            );
        }
    }
}
