/*
 * Scriptable asset that holds step counts for four branches and a total flower count. OnEnable
 * builds the branch lookup, so the World indexers work only after it has run.
 */
using System;
using Swing;
using ZaltaTia;
using UnityEngine;


namespace ZaltaTia.Seasons
{
	public abstract class QuestDefinition : BaseScriptableObject
	{
		public const int branchCount = 4;

		
		[Serializable]
		public class Branch
		{
			public string name;


			public int part2Region1StepCount = 3;
			public int part2Region2StepCount = 3;
		}
		

		[Serializable]
		public class World
		{
			public Branch a;
			public Branch b;
			public Branch c;
			public Branch d;
			
			Branch[] branches;
			
			public void init()
			{
				// The BranchId indexer casts the id to int and uses it as an index into this a, b,
				// c, d order.
				branches = new[] { a, b, c, d };
			}

			public Branch this[int _i]
			{
				get { return branches[_i]; }
			}
			
			public Branch this[BranchId _id]
			{
				get { return branches[(int)_id]; }
			}
		}

		
		[Flatten(false)]
		public World world = new World();
		
		public int totalFlowerCount = 10;

		protected override void OnEnable()
		{
			base.OnEnable();
			world.init();
		}
		
		public int getStepCount(BranchId _branch, Quest _quest)
		{
			throw new ArgumentOutOfRangeException("_quest");
		}
	}

}
