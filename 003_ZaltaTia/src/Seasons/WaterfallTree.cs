/*
 * A waterfall that places child branches along its ribbon and forwards every change of
 * solidLiquidFactor to them. At Start, after the base has set the factor, each branch gets its
 * normalized position on the ribbon and is initialised with the current factor.
 */
using UnityEngine;

using System.Collections.Generic;

using Swing;



namespace ZaltaTia.Seasons {

	public abstract class WaterfallTree : Waterfall {

		private readonly List<WaterfallTreeBranch> branches = new List<WaterfallTreeBranch>();



		protected override void Start() {

			base.Start();



			initBranches();

		}



		private void initBranches() {

			// A zero-length ribbon is skipped to avoid dividing by zero, which leaves the list
			// empty, so branches never react.
			if(ribbon.totalLength.approx(0.0f)) {

				return;

			}



			GetComponentsInChildren(true, branches);

			foreach(var branch in branches) {

				var pointOnSpline = ribbon.getClosestPoint(ribbon.transform.InverseTransformPoint(branch.transform.position));

				var distance = ribbon.getDistanceAtEdgeT(pointOnSpline.index, pointOnSpline.edgeT);

				// For example, a branch 12 units along a 48-unit ribbon gets 0.25.
				branch.cursorAppear = distance / ribbon.totalLength;

				branch.onCursorInit(solidLiquidFactor);

			}

		}



		protected override void onSolidLiquidFactorChanged() {

			base.onSolidLiquidFactorChanged();

			foreach(var branch in branches) {

				branch.onCursorChanged(solidLiquidFactor);

			}

		}

	}

}
