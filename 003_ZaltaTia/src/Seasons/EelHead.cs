/*
 * Gives an eel part a mouth geyser and a switchable ribbon collider. startGeyser creates the
 * geyser once from its prefab at the mouth anchor, and activateCollision turns the collider on.
 */
using Swing;
using Swing.Geometry;
using UnityEngine;

namespace ZaltaTia.Seasons
{
public abstract class EelHead : EelPart
{
    [Asset]
    public Geyser geyserPrefab;
    public Transform mouthSpawnAnchor;
    public RibbonCollider collider;

    //========================================================
    private Geyser geyserInstance;

    //========================================================
    public void startGeyser()
    {
        checkGeyserInstance();
    }

    public void activateCollision()
    {
        collider.enabled = true;
    }

    //========================================================
    private void checkGeyserInstance()
    {
        // An existing instance or a missing prefab stops here, so repeated startGeyser calls
        // create at most one geyser.
        if (geyserInstance || !geyserPrefab)
        {
            return;
        }

        geyserInstance = instantiate(geyserPrefab, mouthSpawnAnchor, Vector3.zero, null, null, Space.Self);
    }

}

}
