/*
 * Defines the asset tree that maps game events to feedback controllers. A single static reference,
 * Feedback.bank, points at the root FeedbackBank, which holds one sub-bank per game element. Each
 * sub-bank is a ScriptableObject whose fields are FeedbackController references, one per event.
 * Gameplay code walks this path to pick a controller and passes it to the feedback manager, as
 * FireflyController does with Feedback.bank.firefly.yap. Every class here is abstract and holds
 * only data, so the concrete assets and their assigned references decide what plays.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Global access point. bank must be assigned before any gameplay code reads Feedback.bank;
	/// otherwise the member access throws NullReferenceException.
	/// </summary>
	public class Feedback
	{
		public static FeedbackBank bank;
	}
	/// <summary>
	/// Empty shared base, so the root bank and every per-element bank belong to one
	/// ScriptableObject family.
	/// </summary>
	public abstract class BaseFeedbackBank : BaseScriptableObject
	{

	}

	/// <summary>
	/// Root bank in which each field is a separate sub-bank asset. A lookup such as bank.fox.jump
	/// needs both the fox sub-bank and its jump controller to be assigned.
	/// </summary>
	public abstract class FeedbackBank : BaseFeedbackBank
	{
		public CheatFeedbackBank cheat;
		public CrawlerFeedbackBank crawler;
		public CrystalFeedbackBank crystal;
		public EelVortexFeedbackBank eelVortex;
		public FernFeedbackBank fern;
		public FireflyFeedbackBank firefly;
		public FlowerFeedbackBank flower;
		public FogBlockFeedbackBank fogBlock;
		public FoxFeedbackBank fox;
		public GenericFeedbackBank generic;
		public GeyserFeedbackBank geyser;
		public GpeActivatorFeedbackBank gpeActivator;
		public GUIFeedbackBank gui;
		public JellyfishStoneFeedbackBank jellyfishStone;
		public LianaFeedbackBank liana;
		public MudFeedbackBank mud;
		public MushroomFeedbackBank mushroom;
		public PineFeedbackBank pine;
		public PineLandingHoleFeedbackBank pineLandingHole;
		public PlayerVortexFeedbackBank playerVortex;
		public RitualSteleFeedbackBank ritualStele;
		public SeasonOrbSelectorFeedbackBank seasonOrbSelector;
		public SlidingRocksFeedbackBank slidingRocks;
		public SnowballFeedbackBank snowball;
		public SnowtreeFeedbackBank snowtree;
		public SpiritBumperFeedbackBank spiritBumper;
		public SpiritFeedbackBank spirit;
		public SpiritFlowerFeedbackBank spiritFlower;
		public StalactiteFeedbackBank stalactite;
		public TagFeedbackBank tag;
		public TallGrassBladeFeedbackBank tallGrassBlade;
		public TransitionFeedbackBank transition;
		public TravelRibbonFeedbackBank travelRibbon;
		public TravelStoneFeedbackBank travelStone;
		public WaterBodyFeedbackBank waterbody;
		public WaterfallFeedbackBank waterfall;
		public WaterfallGeneratorFeedbackBank waterfallGenerator;
		public WaveExplosionFeedbackBank waveExplosion;
		public WindstoneFeedbackBank windstone;
	}
	
	/// <summary>
	/// The per-element banks below follow one pattern: each field names an event of that element
	/// and holds the controller to play for it. An unassigned field is simply null.
	/// </summary>
	public abstract class AltarFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController allSlotActive;
		public FeedbackController yapReact;
		public FeedbackController pendingActivation;
	}

	public abstract class CheatFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController yap;
	}

	public abstract class CompostFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController	willAppearPreview;
		public FeedbackController	appearExplode;
	}

	public abstract class CrawlerFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController waterBuoyancy;
		public FeedbackController waterPuddleSplash;
		public FeedbackController iceBuoyancy;
		public FeedbackController moveExplode;
		public FeedbackController movePine;
		public FeedbackController moveOther;
		public FeedbackController explode;
		public FeedbackController dashGround;
		public FeedbackController jump;
		public FeedbackController land;
		public FeedbackController eggLand;
		public FeedbackController fly;
		public FeedbackController dash;
		public FeedbackController dashandBreak;
		public FeedbackController dashNoEffect;

		public FeedbackController drown;
		public FeedbackController dive;
		public FeedbackController swim;

		public FeedbackController seedPine;
	}

	public abstract class CrystalFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController yap;
		public FeedbackController paint;
		public FeedbackController playerNear;
		public FeedbackController activeRevealLight;
		public FeedbackController activeRevealLightInstant;
	}

	public abstract class DreamNestFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController waitYap;
		public FeedbackController reactYap;
	}

	public abstract class EelVortexFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController open;
		public FeedbackController close;
	}

	public abstract class FearFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController idle;
		public FeedbackController grab;
		public FeedbackController explode;
	}

	public abstract class FernFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController stick;
		public FeedbackController fold;
		public FeedbackController unfold;
	}

	public abstract class FireflyFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController yap;
	}

	public abstract class FlowerFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController eat;
	}

	public abstract class FogBlockFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController idle;
	}

	/// <summary>
	/// Largest per-element bank. Its fields are grouped by blank lines into sets of related events,
	/// such as the water events and the eye events.
	/// </summary>
	public abstract class FoxFeedbackBank : BaseFeedbackBank
	{	
		public FeedbackController yapAtADistance;
		public FeedbackController land;
		public FeedbackController jump;
		public FeedbackController highlight;
		public FeedbackController ritualPossession;
		public FeedbackController seasonStasis;
		public FeedbackController useTravelRibbon;

		public FeedbackController twistReleaseStep;		

		public FeedbackController fakeRitualRibbon;

		public FeedbackController dive;
		public FeedbackController enterInWater;
		public FeedbackController swim;

		public FeedbackController eyeFront;
		public FeedbackController eyeBack;

		public FeedbackController repulsedByFog;

		public FeedbackController fallIntoHubNightmarePit;
	}
}
