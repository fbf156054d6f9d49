/*
 * Scatters flower instances along a ribbon and opens them all, either through a spreading reveal
 * or one by one, then persists the result. On Start it builds a deterministic layout from the seed
 * and marks flowers open if the archive says so. A trigger contact computes the contact's distance
 * along the ribbon. It then runs Update through the phases: particle emitters race out to both
 * ends, a short wait follows, then two growth fronts move outward and open each flower they pass.
 * Individually touched flowers call back into checkAllOpen instead.
 */
using System;
using UnityEngine;
using Swing;
using Swing.Geometry;
using ZaltaTia;

namespace ZaltaTia.Seasons
{
	public abstract class LittleFlowerGroup : RibbonComponent, IArchiveClient, IEventListener<TriggerData>
	{
		public FeedbackPlayer feedbackPlayer;
		public LittleFlowerFeedbackBank bank;
		public FeedbackShapeEmitter emitter1;
		public FeedbackShapeEmitter emitter2;

		/// <summary>
		/// Looked up once from the world by this object's scene and reused afterwards.
		/// </summary>
		private StreamingPage pageCache;
		public StreamingPage page
		{
			get
			{
				if(!pageCache)
				{
					pageCache = Manager.world.findLdPage(this.gameObject.scene);
				}
				return pageCache;
			}
		}
		
		private class Archive : PersistentArchive<bool> {}
		private readonly Archive archive = new Archive();

		public BaseMonoBehaviour trigger;

		[TooltipAttribute("Number of spawns per meter")]
		public float density = 10;

		public FloatRange widthRange = new FloatRange(-0.5f, 0.5f);

		public AngleRange angleRange = new AngleRange(Angle.fromDegrees(-30), Angle.fromDegrees(30));

		[ValidatorRange(0.01f, Mathf.Infinity)]
		public FloatRange scaleRange = new FloatRange(1, 2);

		public FloatRange depthRange = new FloatRange(-0.1f, 0.1f);

		[TooltipAttribute("Chance that an item can be spawned in the fading zone")]
		public AnimationCurve fadeSpawnChanceCurve = AnimationCurveExt.easeIn(0, 0, 1, 1);
		[TooltipAttribute("Items in the fading zone are closer to the middle")]
		public AnimationCurve fadeNormalCurve = AnimationCurveExt.easeIn(0, 0, 1, 1);
		[TooltipAttribute("Items in the fading zone are smaller")]
		public AnimationCurve fadeScaleCurve = AnimationCurveExt.easeIn(0, 0.5f, 1, 1);

		[Serializable]
		public class CustomSpawner : Spawner<LittleFlowerInstance> {}
		public CustomSpawner spawner;

		public bool randomFlipX;
		public bool randomFlipY;
		public Gradient colorGradient;

		[Header("Fading")]
		[ValidatorRange(0, Mathf.Infinity)]
		public float fadeInLength;
		[ValidatorRange(0, Mathf.Infinity)]
		public float fadeOutLength;

		public RandomSeeder randomSeed;

		private Transform splineTransform;

		protected override void Start()
		{
			dummy_Start();
			LittleFlowerGroupManager.register(this);
			init();
		}

		protected override void OnDestroy()
		{
			dummy_OnDestroy();
			destroySpawns();
			LittleFlowerGroupManager.unregister(this);
		}
		
		BaseArchive IArchiveClient.archive { get { return archive; } }

		public bool isOpen { get { return archive.persistent; } private set { archive.persistent = value; } }

		/// <summary>
		/// The component is disabled so Update does not run until a trigger contact enables it. An
		/// already-open group also stops listening to its trigger, and its flowers are built in the
		/// open pose.
		/// </summary>
		private void init()
		{
			isOpen = archive.persistent;
			if(isOpen)
			{
				trigger.enabled = false;
			}
			this.enabled = false;
			buildSpawns();
		}

		private void setOpen()
		{
			this.enabled = false;
			isOpen = true;

			var page = Manager.world.findLdPage(gameObject.scene);
			GameSave.current.worldArchive.updateUnlockedFlowerCount(page.ldScene);
			feedbackPlayer.play(bank.burst);
			feedbackPlayer.stop(bank.spreadLeft, false);
			feedbackPlayer.stop(bank.spreadRight, false);
		}

		/// <summary>
		/// Returns on the first closed flower, so only a group whose items are all open gets
		/// opened. A group with no spawned items opens on the first call.
		/// </summary>
		public void checkAllOpen()
		{
			if(isOpen) return;
			for(int i = 0, l = spawner.items.Count; i < l; i++)
			{
				var item = spawner.items[i];
				if(!item.isOpen)
				{
					return;
				}
			}
			setOpen();
		}

		/// <summary>
		/// Releases any previous spawns and resets the seed, so every build gives the same layout
		/// for the same seed and settings.
		/// </summary>
		private void buildSpawns()
		{
			spawner.init(transform);
			spawner.releaseAll();

			var ribbon = this.ribbon;
			splineTransform = ribbon.transform;
			float length = ribbon.totalScaledLength;
			
			// Count is a number of attempts rather than flowers. For example, a ribbon 2.5 m long
			// at density 10 makes 25 attempts, and some of these may be rejected in the fade
			// zones.
			int count = Mathf.CeilToInt(length * density);
			var seed = randomSeed;
			seed.reset();
			for(int i = 0; i < count; ++i)
			{
				float dist = seed.nextFloat() * length;
				float width = seed.nextFloat(widthRange);
				Angle angle = seed.nextAngle(angleRange);
				float scale = seed.nextFloat(scaleRange);

				bool flipX = seed.nextBool() && randomFlipX;
				bool flipY = seed.nextBool() && randomFlipY;
				
				float depth = seed.nextFloat(depthRange);

				UnityEngine.Color color = colorGradient.Evaluate(seed.nextFloat());

				// fading
				float fadeFactor01 =
					dist < fadeInLength ? // => 0-1
					dist / fadeInLength :
					dist > length - fadeOutLength ? // => 0-1
					(length - dist) / fadeOutLength :
					1;
				float fadeChance = fadeSpawnChanceCurve.Evaluate(fadeFactor01);
				// This draw happens on every attempt, and nothing inside the branch draws from the
				// seed. Rejecting a spawn therefore does not shift the random values that later
				// attempts receive.
				float randomChance = seed.nextFloat();
				if(fadeChance >= randomChance)
				{
					width *= fadeNormalCurve.Evaluate(fadeFactor01);
					scale *= fadeScaleCurve.Evaluate(fadeFactor01);
					
					var item = spawner.acquire();

					// flower position
					var p = ribbon.atScaled(dist);
					// The ribbon's local scale at that point multiplies both the sideways offset
					// and the flower size. The flips negate the x or y scale.
					float scaleAdjust = p.scale;
					
					TransformCoordinates tc = new TransformCoordinates();
					tc.position = p.pos + (p.normal * (scaleAdjust * width));
					tc.position.z += depth;
					tc.rotation = angle.toQuaternion();
					scale *= scaleAdjust;
					tc.scale = new Vector3(flipX ? -scale : scale, flipY ? -scale : scale, scale);
					// The coordinates are built in the ribbon's local space and then converted
					// through the spline transform before being applied to the item.
					tc.transform(splineTransform);
					item.transform.coordinates(tc);
					item.setColor(color);
					// The item keeps its distance along the ribbon so the growth fronts can later
					// open it by distance.
					item.init(this, isOpen, dist);
				}
			}
		}

		private void destroySpawns()
		{
			spawner.destroy();
		}

		/// <summary>
		/// Both fronts start at the activator's closest point on the ribbon. The starting distance
		/// is saved because the fronts are rewound to it when growth begins.
		/// </summary>
		void IEventListener<TriggerData>.onEvent(TriggerData _event)
		{
			if(isOpen) return;
			
			var tr = _event.activator.transform;
			var pathPos = splineTransform.InverseTransformPoint(tr.position);
			var closest = ribbon.getClosestPoint(pathPos);
			float dist = ribbon.getDistanceAtEdgeT(closest.index, closest.edgeT);
			propagateDistLeft = propagateDistRight = dist;

			propagateDistLeftInit = propagateDistLeft;
			propagateDistRightInit = propagateDistRight;
			
			this.enabled = true;
			phase = Phase.ParticlesPre;
			updateMovingEmittersPosition();
			feedbackPlayer.play(bank.spreadLeft);
			feedbackPlayer.play(bank.spreadRight);
		}

		private void updateMovingEmittersPosition()
		{
			var pos1 = ribbon.transform.TransformPoint(ribbon.getPosAtDistance(propagateDistLeft));
			emitter1.transform.position2d(pos1);
			var pos2 = ribbon.transform.TransformPoint(ribbon.getPosAtDistance(propagateDistRight));
			emitter2.transform.position2d(pos2);
		}

		public float propagateSpeed = 1;
		private float propagateDistLeftInit;
		private float propagateDistRightInit;
		private float propagateDistLeft;
		private float propagateDistRight;

		private enum Phase
		{
			ParticlesPre,
			FlowerGrowPreWait,
			FlowerGrow,
			ParticlesPost,
		}
		private Phase phase;

		private float timeLeft;
		
		/// <summary>
		/// ParticlesPost has no case, and setOpen also disables the component, so updates stop
		/// after growth finishes.
		/// </summary>
		protected override void Update()
		{
			dummy_Update();

			switch(phase)
			{
				case Phase.ParticlesPre:
				
					float dtPre = Time.deltaTime;
					// The emitters move at a constant ten times propagateSpeed, the left one
					// toward 0 and the right one toward the ribbon's total length. The phase
					// advances only once both have arrived.
					bool done0 = Math2d.interpolateConstantTo(propagateDistLeft, 0, dtPre, propagateSpeed * 10, out propagateDistLeft);
					bool done1 = Math2d.interpolateConstantTo(propagateDistRight, ribbon.totalLength, dtPre, propagateSpeed * 10, out propagateDistRight);
					updateMovingEmittersPosition();

					if(done0 && done1)
					{
						phase = Phase.FlowerGrowPreWait;
						timeLeft = 0.5f;
					}
					break;

				case Phase.FlowerGrowPreWait:
				
					timeLeft -= Time.deltaTime;
					if(timeLeft < 0)
					{
						phase = Phase.FlowerGrow;
						feedbackPlayer.play(bank.grow);
						// The fronts restart from the contact point, so the flowers open outward
						// from where the group was touched.
						propagateDistLeft = propagateDistLeftInit;
						propagateDistRight = propagateDistRightInit;
					}
					break;

				case Phase.FlowerGrow:
					float dt = Time.deltaTime;
					propagateDistLeft = Math2d.interpolateTo(propagateDistLeft, 0, dt, propagateSpeed);
					propagateDistRight = Math2d.interpolateTo(propagateDistRight, ribbon.totalScaledLength, dt, propagateSpeed);

					bool allDone = true;
					// Every item is checked on each frame without an early exit, so all flowers
					// inside the current range start opening on the same frame.
					for(int i = 0, l = spawner.items.Count; i < l; i++)
					{
						var item = spawner.items[i];
						if(!item.checkOpen(propagateDistLeft, propagateDistRight))
						{
							allDone = false;
						}
					}
					if(allDone)
					{
						phase = Phase.ParticlesPost;
						setOpen();
					}
					break;
			}
		}
	}
}
