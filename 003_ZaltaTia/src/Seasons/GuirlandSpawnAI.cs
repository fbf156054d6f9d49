/*
 * Copies the spawner's light type onto the light element of this piece's render object.
 */
namespace ZaltaTia.Seasons {
	public abstract class GuirlandSpawnAI : WaterfallSpawnAI {
        
        public void onSpawn(GuirlandSpawner _spawner) {
            ((GuirlandRenderObjectAndLight)renderObject).lightElement.type = _spawner.lightType;
        }
    }
}
