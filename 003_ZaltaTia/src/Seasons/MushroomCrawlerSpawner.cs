using System;
using UnityEngine;
using Boomlagoon.Json;


namespace ZaltaTia.Seasons
{
  /// <summary>
  /// Holds one crawler egg on a mushroom. A bounce detaches the egg, which hatches a crawler; the
  /// egg grows back regrowDelay seconds after that crawler is gone. The detached state is saved.
  /// </summary>
  public abstract class MushroomCrawlerSpawner : BaseMonoBehaviour, IArchiveClient
  {
    #region types

    public struct ArchiveData
    {
      public static implicit operator ArchiveData(JsonValue value)
      {
        var data = new ArchiveData();
        data.fromJson(value.Object);
        return data;
      }

      public static implicit operator JsonValue(ArchiveData value)
      {
        return new JsonValue(value.toJson());
      }

      public JsonObject toJson()
      {
        return new JsonObject()
        {
          { "__type", "MushroomCrawlerSpawner_ArchiveData" },
          { "eggDetached", eggDetached },
        };
      }

      public void fromJson( JsonObject _json )
      {
        JsonValue v;
        if (_json.TryGetValue( "eggDetached", out v ))
          eggDetached = (bool)v;
      }

      public bool eggDetached;
    }

    private class Archive : PersistentArchive<ArchiveData>
    {
    }

    #endregion

    #region public

    [Asset] public CrawlerController crawlerPrefab;
    public Transform spawnPoint;
    public float regrowDelay = 5f;

    /// <summary>
    /// Raised when the egg has grown back.
    /// </summary>
    public event Action onCanSpawnEgg;

    public bool canSpawnEgg { get { return !eggDetached; } }

    /// <summary>
    /// Hatches a crawler from the egg if there is one; returns false otherwise.
    /// </summary>
    public bool tryDetachEgg()
    {
      if (!canSpawnEgg || !crawlerPrefab)
        return false;

      var t = spawnPoint ? spawnPoint : transform;
      crawler = instantiate(crawlerPrefab, null, t.position, null, null, Space.World, (c) =>
      {
        c.startState = CrawlerController.StartState.EggBorn;
        c.autoDestroyInstanceAfterTooMuchTimeOutOfScreen = true;
      });
      eggDetached = true;
      regrowTime = 0f;
      writeArchive();
      return true;
    }

    #endregion

    #region private

    private readonly Archive archive = new Archive();
    private CrawlerController crawler;
    private bool eggDetached;
    private float regrowTime;

    BaseArchive IArchiveClient.archive { get { return archive; } }

    private void writeArchive()
    {
      archive.persistent.eggDetached = eggDetached;
    }

    protected override void Start()
    {
      base.Start();
      eggDetached = archive.hasPersistent && archive.persistent.eggDetached;
    }

    protected override void Update()
    {
      base.Update();
      // The egg only regrows once the hatched crawler no longer exists.
      if (!eggDetached || crawler)
        return;

      regrowTime += Time.deltaTime;
      if (regrowTime < regrowDelay)
        return;

      eggDetached = false;
      writeArchive();
      if (onCanSpawnEgg != null)
        onCanSpawnEgg();
    }

    #endregion
  }
}
