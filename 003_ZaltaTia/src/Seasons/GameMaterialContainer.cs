/*
 * Holds an optional game material and falls back to Manager.data.defaultGameMaterial when none is
 * set or the set one is destroyed.
 */
using UnityEngine;

using Swing.Geometry;

namespace ZaltaTia.Seasons
{
public abstract class GameMaterialContainer : ZaltaTia.BaseMonoBehaviour
{
    [SerializeField]
        protected   GameMaterial        gameMaterial = null;

    public GameMaterial getGameMaterial()
    {
        return (gameMaterial) ? gameMaterial : Manager.data.defaultGameMaterial;
    }

    public void setGameMaterial(GameMaterial _gameMaterial)
    {
        gameMaterial = _gameMaterial;
    }

}
}
