/*
 * This action moves one or more objects along cinematic paths over the action's duration. For each
 * item, missing path and movable references are resolved from markers, and the move range is
 * narrowed from begin and end markers. The movable receives onMoveBegin at trigger and onMove with
 * an eased cursor between 0 and 1 on each time update. At the end it receives a final onMove at 1,
 * followed by onMoveEnd. Items lacking a movable or a path are skipped at each stage.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using Swing;
using ZaltaTia.Seasons;

using Object = UnityEngine.Object;

namespace CinemaDirector.Swing {
  [CutsceneItem("Swing", "Move Along Path", CutsceneItemGenre.GlobalItem)]
  public class MoveAlongPath : CinemaGlobalAction {
    [Serializable]
    public class MoveItem {
      [global::ZaltaTia.Flatten]
      public CutsceneCursorMoveData data = new CutsceneCursorMoveData();

      public void checkReference() {
        // This returns early only when both references are set. If either is missing, the path is
        // re-resolved from its marker whenever one is configured, even if a path was already
        // assigned.
        if(data.moveable != null && data.path) {
          return;
        }

        if(data.autoReferencePathFromMarker != CinematicPathMarkerType.None) {
          var pathMarker = CinematicPathMarkerManager.fromMarker(
            data.autoReferencePathFromMarker, data.markerSeason);
          // A marker that is not found clears the path, and the item is then skipped by the
          // callers.
          data.path = pathMarker ? pathMarker.cinematicPath : null;
        }

        Season season;
        switch(data.autoReferenceMovableFromMarker) {
          case CutsceneCursorMoveData.MovableMarkerType.SeasonSpirit: {
            if(firstSeasonFromSeasonMarkerMask(out season)) {
              // When the mask holds no known season, m_movable is left unchanged.
              data.m_movable = SeasonsSpirit.getSeasonSpirit(season);
            }
            break;
          }
        }
      }

      public void checkPath() {
        if(!data.path) {
          return;
        }

        if(!data.path.ribbon) {
          return;
        }

        // refreshes the spline if the camera node do not have any position (no curve calculation are done)
        if(data.path.ribbon.totalLength < 0.1f && data.path.ribbon.nodes.Length > 1) {
          data.path.ribbon.forceUpdate();
        }
      }

      public void checkMoveRange() {
        if(!data.path) {
          return;
        }

        if(!data.usePathMarker) {
          return;
        }

        var begin = CinematicPathMarkerManager.fromMarker(data.markerBegin, data.markerSeason);
        var end = CinematicPathMarkerManager.fromMarker(data.markerEnd, data.markerSeason);
        // A missing begin marker gives 0 and a missing end marker gives 1, so with neither found
        // the whole path is used. Cursors outside the path are clamped, for example 1.3 becomes 1.
        data.moveRange.min = begin ? Mathf.Clamp01(begin.getNearestCursorOnPath()) : 0f;
        data.moveRange.max = end ? Mathf.Clamp01(end.getNearestCursorOnPath()) : 1f;
      }

      bool firstSeasonFromSeasonMarkerMask(out Season _outSeason) {
        // The order of checks sets precedence: Winter, Autumn, Summer, then Global. A mask of
        // Autumn and Summer therefore yields Autumn. With no matching flag, it returns false and
        // outputs Winter, which callers ignore.
        if(data.markerSeason.hasFlag(Season.Winter)) {
          _outSeason = Season.Winter;
          return true;
        }
        if (data.markerSeason.hasFlag(Season.Autumn)) {
          _outSeason = Season.Autumn;
          return true;
        }
        if (data.markerSeason.hasFlag(Season.Summer)) {
          _outSeason = Season.Summer;
          return true;
        }
        if(data.markerSeason.hasFlag(Season.Global)) {
          _outSeason = Season.Global;
          return true; 
        }
        _outSeason = Season.Winter;
        return false;
      }
    }

    public MoveItem[] items;

    public override void Trigger() {
      beginMove();
    }

    float getMoveCursor(MoveItem _item, float _time) {
      // For example, a time of 1.5 with a Duration of 3 gives 0.5. EaseInOut passes that value
      // through MathfExt.smooth, while Linear and any unknown easing return it unchanged.
      float cursor = Mathf.Clamp01(_time / Duration);
      switch(_item.data.moveProgressEasing) {
        case CutsceneCursorMoveData.MoveProgressEase.EaseInOut: {
          return global::ZaltaTia.MathfExt.smooth(cursor);
        }

        case CutsceneCursorMoveData.MoveProgressEase.Linear:
        default: {
          return cursor;
        }
      }
    }

    void beginMove() {
      if(items.isNullOrEmpty()) {
        return;
      }

      foreach(var item in items) {
        item.checkReference();
        item.checkMoveRange();

        // Items still missing a movable or a path after resolution get no onMoveBegin.
        if(item.data.moveable == null || !item.data.path) {
          continue;
        }

        item.data.moveable.onMoveBegin(item.data);
      }
    }

    void updateMove(float _time) {
      if(items.isNullOrEmpty()) {
        return;
      }
      // Times outside 0 to Duration send no onMove, so the final position comes from endMove.
      if(_time < 0f || _time > Duration) {
        return;
      }

      foreach(var item in items) {
        // checkPath runs before checkReference, so a path resolved during this call is refreshed
        // only on the next update.
        item.checkPath();
        item.checkReference();
        item.checkMoveRange();

        // A ribbon with about zero length is skipped, which avoids moving along a curve that has
        // not been computed.
        if(item.data.moveable == null || !item.data.path ||
            !item.data.path.ribbon ||
            item.data.path.ribbon.totalLength.approx(0f)) {
          continue;
        }

        item.data.moveable.onMove(item.data, getMoveCursor(item, _time));
      }
    }

    void endMove() {
      if (items.isNullOrEmpty()) {
        return;
      }

      foreach(var item in items) {
        // endMove does not re-resolve references or check the ribbon length. It relies on what the
        // last update left in data.
        if(item.data.moveable == null || !item.data.path) {
          continue;
        }

        item.data.moveable.onMove(item.data, 1f);
        item.data.moveable.onMoveEnd(item.data);
      }
    }

    public override void UpdateTime(float time, float deltaTime) {
      updateMove(time);
    }

    public override void SetTime(float time, float deltaTime) {
      // Scrubbing goes through the same update as playback, so the movable jumps to the position
      // for the given time.
      updateMove(time);
    }

    public override void End() {
      endMove();
    }

    public override void ReverseEnd() {
    }

    public override void Stop() {
    }

    public override void ReverseTrigger() {
    }
  }
}
