/*
 * After base.onSpawn builds the pieces, each spawn's AI is cast to GuirlandSpawnAI and handed this
 * spawner, so it reads lightType.
 */
namespace ZaltaTia.Seasons {

    public abstract class GuirlandSpawner : WaterfallSpawner {

        public LightFlags lightType = LightFlags.FrontAndBack;

        protected override void onSpawn() {
            base.onSpawn();
            for (int i = 0, iMax = spawns.Count; i < iMax; i++) {
                var spawn = spawns[i];
                var ai = (GuirlandSpawnAI)spawn.ai;
                ai.onSpawn(this);
            }
        }

    }
}
