/*
 * Picks the game material under a stuck object. Contact stim events add and remove containers, and
 * solveGameMaterial prefers the last container entered over the material of the edge the object is
 * stuck to.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Swing.Geometry;

namespace ZaltaTia.Seasons
{
public abstract class GameMaterialSolver : ZaltaTia.BaseMonoBehaviour, IEventListener<GameMaterialContactStim>, IGameMaterialSolver
{
    [SerializeField]
    protected StickOnShape  stickOnShape = null;

    private readonly List<GameMaterialContainer> gameMaterialContainers = new List<GameMaterialContainer>();

    public GameMaterial solveGameMaterial()
    {
        // The result is null when there is no StickOnShape or it is not stuck, even if containers
        // were entered.
        if (!stickOnShape)
            return null;

        if (!stickOnShape.isSticked)
            return null;

        if (gameMaterialContainers.Count <= 0)
            return stickOnShape.stickEdge.gameMaterial;
        else
            return gameMaterialContainers[gameMaterialContainers.Count - 1].getGameMaterial();
    }

    public FeedbackMaterial solveFeedbackMaterial()
    {
        var sol = this.solveGameMaterial();
        if (sol == null)
            return null;
        else
            return sol.feedbackMaterial;
    }

    void IEventListener<GameMaterialContactStim>.onEvent(GameMaterialContactStim _data)
    {
        switch (_data.state)
        {
        case StimEventState.Enter:
            // An Enter without a matching Exit leaves the container listed; duplicate Enters add
            // it twice, and each Exit removes one.
            gameMaterialContainers.Add(_data.gameMaterialContainer);
            break;

        case StimEventState.Exit:
            gameMaterialContainers.Remove(_data.gameMaterialContainer);
            break;
        }
    }

    public bool hasOrientation
    {
        get { return stickOnShape && (stickOnShape.stickEdge != null); }
    }

    public Vector2 upOrientation
    {
        // This reads stickEdge directly, so check hasOrientation first.
        get { return stickOnShape.stickEdge.normal; }
    }
}
}
