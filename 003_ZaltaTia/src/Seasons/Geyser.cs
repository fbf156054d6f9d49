/*
 * Drives a ribbon-shaped geyser whose height and water-or-ice state follow the season. Start
 * restores size and the spawn-consumed flag from the persistent archive, or uses initSizeOnWinter,
 * then sets the solid/liquid factor at once and may spawn a crawler. A season activation, or a
 * season transition end, starts a one-second coroutine that lerps solidLiquidFactor, and its
 * setter pushes colour, scroll speed and the ice cursor into every slice. In the same step
 * SizeHandler animates the ribbon length cursor toward the size for the new season. While frozen,
 * an explosion drops the size one step; size and spawn-consumed changes are written back to the
 * archive.
 */
using ZaltaTia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.Json;
using System.Linq;
using Swing.Geometry;

namespace ZaltaTia.Seasons
{
    using RibbonRenderer = Swing.Geometry.RibbonRenderer;

    public abstract class Geyser : RibbonComponent, IEventListener<ExplosionStim>, IArchiveClient, IActivableGpe, IEventListener<GeyserInitEvent>
    {
        /// <summary>
        /// Exposes the private archive instance to the archive system through the interface, typed
        /// as its base class.
        /// </summary>
        BaseArchive IArchiveClient.archive
        {
            get
            {
                return this.archive;
            }
        }

        readonly Archive archive = new Archive();




        /// <summary>
        /// The persisted state of one geyser; it round-trips through JSON under a "__type" tag.
        /// </summary>
        public struct ArchiveData {
            #region properties
            public Size size;
            public bool spawnConsumed;
            #endregion properties

            #region json
            public JsonObject toJson () {
                return new JsonObject ()
                {
                    {"__type", "Geyser_ArchiveData"},
                    {"size", size},
                    {"spawnConsumed", spawnConsumed}
                };
            }
            public void fromJson (JsonObject _json) {
                JsonValue jValue;
                // Missing keys leave the field as it was; through the implicit operator below,
                // that means Low and false.
                if(_json.TryGetValue("size", out jValue)){
                    // Size is stored as its int value and is cast back through int.
                    size = (Size)(int)jValue;
                }
                if(_json.TryGetValue("spawnConsumed", out jValue)){
                    spawnConsumed = (bool)jValue;
                }
            }
            public static implicit operator JsonValue (ArchiveData value) {
                return new JsonValue(value.toJson());
            }
            /// <summary>
            /// Starts from defaults so that an absent key still gives a defined value; the
            /// JsonValue must hold an object.
            /// </summary>
            public static implicit operator ArchiveData (JsonValue value) {
                ArchiveData a;
                a.size = default(Size);
                a.spawnConsumed = default(bool);
                a.fromJson(value.Object);
                return a;
            }
            #endregion json
        }

        #region archive class
        class Archive : PersistentArchive<ArchiveData>
        {
        }
        #endregion archive class

        #region enums
        /// <summary>
        /// Ordered from smallest to largest; explode steps down this order and stops at Low.
        /// </summary>
        public enum Size {Low, Medium, High}
        /// <summary>
        /// The two-word states mark a running solidLiquidFactorTransition; the plain states are its
        /// end points.
        /// </summary>
        private enum MolecularState { Liquid, Solid, SolidToLiquid, LiquidToSolid}
        #endregion enums

        #region SizeUtils
        static class SizeUtil{
            
            /// <summary>
            /// Summer gives Low, Autumn Medium, Spring High, and Winter or any other value falls to
            /// High.
            /// </summary>
            public static Size sizeFromSeason (Season _season) {
                switch(_season){
                    case (Season.Summer):
                        return (Size.Low);
                    case (Season.Spring):
                        return (Size.High);
                    case (Season.Autumn):
                        return (Size.Medium);
                    default:
                        return (Size.High);
                }
            }
        }
        #endregion SizeUtis

        #region SizeHandler
        /// <summary>
        /// Owns the current size and the heights it maps to. init must run before any other use,
        /// because the size setter calls back into owner.
        /// </summary>
        [Serializable]
        public class SizeHandler{
            private Size m_size;
            public Size size {
                get{return(m_size);}
                // Every assignment persists at once through the owner, so owner is assigned before
                // size in init.
                private set{
                    m_size = value;
                    owner.writeArchive();
                }
            }
            /// <summary>
            /// lowHigh and mediumHigh are distances along the ribbon. High always uses the ribbon's
            /// full totalLength.
            /// </summary>
            public float lowHigh = 1f;
            public float mediumHigh = 4f;
            public float maximumHigh = 8f;
            public float iceColliderOffset = 0.1f;
            public float breakOffset = 1f;
            public float changeSizeSpeed = 1f;
            Geyser owner;

            /// <summary>
            /// Converts the height for the size into a length-cursor fraction. For example, Medium
            /// 4 on a ribbon of totalLength 8 gives 0.5. It then applies the cursor with the ice
            /// spawner, places the tip at once and sets buoyancy.
            /// </summary>
            public void init(Geyser _owner, Size _size){
                owner = _owner;
                size = _size;
                float ribbonDistanceHigh = getHigh(size);
                float high = ribbonDistanceHigh / _owner.ribbon.totalLength;
                applyLengthCursor(high, true);
                checkTipActivationAndPosition(true);
                checkBuoancyState();
            }

            #region seed
            internal void onForceSizeEvent(GeyserInitEvent _event)
            {
                // The event's size is the one that remains; each of the two assignments also
                // writes the archive.
                this.size = Size.High;
                this.size = _event.size;
                float ribbonDistanceHigh = this.getHigh(this.size);
                float high = ribbonDistanceHigh / this.owner.ribbon.totalLength;
                this.applyLengthCursor(high, true);
                this.checkTipActivationAndPosition(true);
                this.checkBuoancyState();
            }
            #endregion seed

            #region season side effect
            /// <summary>
            /// Stops any running resize so two coroutines never drive lengthCursor at once. The tip
            /// and buoyancy follow the global season right away. Winter keeps the current length,
            /// so no resize starts and isInTransition stays false.
            /// </summary>
            public void applySeasonEffect(Season _season){
                if(changeSizeCoroutine !=null){
                    owner.StopCoroutine(changeSizeCoroutine);
                    changeSizeCoroutine = null;
                }
                checkTipActivationAndPosition(false);
                checkBuoancyState();
                if(_season == Season.Winter){
                    return;
                }
                changeSizeCoroutine = owner.StartCoroutine(changeSize(owner, _season));
            }

            public void onSeasonTransitionEnd(Season _from, Season _to){
                applySeasonEffect(_to);
            }

            /// <summary>
            /// Takes a Size despite the parameter name. An unlisted value returns the current
            /// height, which leaves the length unchanged.
            /// </summary>
            private float getHigh(Size _season){
                switch(_season){
                    case(Size.Low):
                        return (lowHigh);
                    case(Size.High):
                        return(owner.ribbon.totalLength);
                    case(Size.Medium):
                        return(mediumHigh);
                    default:
                        return(owner.ribbon.totalLength*owner.ribbon.lengthCursor);
                }
            }

            Coroutine changeSizeCoroutine;
            /// <summary>
            /// The duration is distance over changeSizeSpeed. For example, with totalLength 8,
            /// cursor 0.5 (height 4), Summer gives Low = 1, so dist is 3; at speed 1 that is 3 s,
            /// and the cursor moves from 0.5 to 0.125.
            /// </summary>
            IEnumerator changeSize(Geyser _owner, Season _season){
                this.size = SizeUtil.sizeFromSeason(_season);
                float nextHigh = Mathf.Clamp(getHigh(size), 0, _owner.ribbon.totalLength);
                float currHigh = _owner.ribbon.totalLength * _owner.ribbon.lengthCursor;
                float currCursor = _owner.ribbon.lengthCursor;
                float startCursor = nextHigh / _owner.ribbon.totalLength;
                float dist = Mathf.Abs(nextHigh - currHigh);
                float time = dist / changeSizeSpeed;
                float timeMax = time;
                // A zero distance skips the loop, which also avoids dividing by a zero timeMax.
                bool done = time.approx(0,1e-6f);

                // Buoyancy is updated before growth for Medium or High, but only after shrinking
                // for Low, so the area stays active until the geyser is small.
                if(this.size!=Size.Low){
                    this.checkBuoancyState();
                }
                FeedbackPlayer fp = _owner.feedbackPlayer;
                if(fp){             
                    // Chooses the increase feedback only when the target cursor is above the
                    // current one; an equal target plays decrease.
                    FeedbackController feedback = (currCursor < startCursor)?
                        Feedback.bank.geyser.increaseSize:
                        Feedback.bank.geyser.decreaseSize;
                    fp.play(feedback);
                }
                while(!done){
                    time-=Time.deltaTime;
                    if(time<0){
                        time=0;
                        done = true;
                    }

                    // factor falls from 1 to 0 as time runs out, eased by smooth(). The last pass,
                    // with time 0, lands exactly on the target cursor, and the ice spawner is not
                    // touched during the animation.
                    float factor = (time/timeMax).smooth();
                    applyLengthCursor(Mathf.Lerp(currCursor, startCursor, 1f - factor) , false);
                    // No yield after the final step, so changeSizeCoroutine is cleared in the same
                    // frame the target is reached.
                    if(!done){
                        yield return null;
                    }
                }
                if(this.size==Size.Low){
                    this.checkBuoancyState();
                }
                changeSizeCoroutine = null;
            }
            #endregion season side effect

            #region utils
            /// <summary>
            /// Sets the ribbon cursor and stretches particleScale on z to the height in world
            /// units. With _affectIce, the ice spawner follows the cursor in Winter, is reset to 0
            /// otherwise, and is rebuilt.
            /// </summary>
            private void applyLengthCursor(float _lengthCursor, bool _affectIce){
                owner.ribbon.lengthCursor = _lengthCursor;
                if(owner.particleScale){
                    float particleScale = owner.ribbon.lengthCursor * owner.ribbon.totalLength;
                    owner.particleScale.localScale = owner.particleScale.localScale.z(particleScale);
                }
                if(_affectIce && owner.iceSpawner){
                    if(Manager.seasons.season == Season.Winter){
                        owner.setIceSpawnerCursor(_lengthCursor, true);
                    }else{
                        owner.setIceSpawnerCursor(0, true);
                    }
                }
            }
            private void checkTipActivationAndPosition(bool _instant){
                float high = owner.ribbon.totalLength*owner.ribbon.lengthCursor;
                // The tip sits 0.1 below the current top of the ribbon.
                Vector3 pos = owner.ribbon.getPosAtDistance(high-0.1f);
                // The ice tip and ice collider are on only while the global season is Winter.
                bool shouldBeActivated = Manager.seasons.season == Season.Winter;
                owner.tipGroup.transform.localPosition = pos;
                owner.iceTip.setAnimState(shouldBeActivated, _instant);
                owner.iceCollider.enabled = shouldBeActivated;
            }
            /// <summary>
            /// Low always disables the area. Other sizes make it Passive in Winter and Active in
            /// other seasons.
            /// </summary>
            private void checkBuoancyState(){
                if(owner.buoancyArea){
                    if(this.size != Size.Low){
                        owner.buoancyArea.state = (Manager.seasons.season == Season.Winter)?
                            WaterBuoyancyArea.State.Passive:
                            WaterBuoyancyArea.State.Active;
                    } else {
                        owner.buoancyArea.state = WaterBuoyancyArea.State.Unactive;
                    }
                }
            }
            #endregion utils

            /// <summary>
            /// Plays the break feedback, sends an explode impulse to everything stuck to the ice
            /// collider, and shortens the ribbon by breakOffset. For example, 1 over totalLength 8
            /// takes 0.125 off the cursor. The size then steps High to Medium to Low, and each step
            /// is written to the archive.
            /// </summary>
            public void explode(){
                if(owner.feedbackPlayer){
                    owner.feedbackPlayer.play(Feedback.bank.geyser.tipBreak);
                }
                owner.iceCollider.users.sendEvent(owner, StickingShapeEvent.State.ExplodeImpulse);
                float breakFactor = breakOffset / owner.ribbon.totalLength;
                applyLengthCursor(owner.ribbon.lengthCursor-breakFactor, true);
                checkTipActivationAndPosition(true);
                switch(size){
                    case(Size.High):
                        size = Size.Medium;
                        break;
                    case(Size.Medium):
                        size = Size.Low;
                        break;
                }
            }

            /// <summary>
            /// Used by queryActivation to decide whether a non-winter season still has to resize
            /// the geyser.
            /// </summary>
            internal bool sizeMatch(Season _season){
                return(this.size == SizeUtil.sizeFromSeason(_season));
            }

            /// <summary>
            /// True while changeSize is running; checkAllActivationDone waits on it.
            /// </summary>
            public bool isInTransition{
                get{
                    return(changeSizeCoroutine != null);
                }
            }
        }
        #endregion SizeHandler

        #region slices
        [Serializable]
        public class WaterSlice{
            public string name;
            public RibbonRenderer renderer;
            public float speedFactor;
            public Color colorOn = Color.white;
            public Color colorOff = Color.white;
            [UnityEngine.Serialization.FormerlySerializedAsAttribute("particles")]
            public ParticleSystem[] particlesWater;
            private bool particlePlaying;
            private Color color;
            private float m_solidLiquidFactor;
            /// <summary>
            /// Tracks direction: a rising value means thawing. Colour lerps from colorOff to
            /// colorOn. A falling value below 0.3 stops emission, and a rising value starts
            /// particles if they are not playing.
            /// </summary>
            private float solidLiquidFactor{
                set{
                    bool transition = value > m_solidLiquidFactor;
                    m_solidLiquidFactor = value;
                    this.color = Color.Lerp(colorOff, colorOn, value);
                    if(particlesWater.isNullOrEmpty()){
                        return;
                    }
                    if(particlePlaying && !transition && value<0.3f){
                        this.stopParticlesWater();
                        return;
                    }
                    if(!particlePlaying){
                        if(transition && value>-1){
                            playParticlesWater();
                        }
                        return;
                    }
                }
            }
            public void applySolidLiquidFactor(Geyser _owner, float _solidLiquidFactor){
                this.solidLiquidFactor = _solidLiquidFactor;
                renderer.uvScroll = new Vector2(speedFactor * _owner.speed, 0);
                renderer.color = color;
                // Once the owner is fully frozen, particles are stopped and their emitted
                // particles removed; this only acts if they are still flagged as playing.
                if(!particlesWater.isNullOrEmpty() && _owner.solidLiquidFactor.approx(0)){
                    clearParticlesWater();
                }
            }
            /// <summary>
            /// Unlike stopParticlesWater, this also clears particles already in flight.
            /// </summary>
            private void clearParticlesWater(){
                if(!particlePlaying){return;}
                particlePlaying = false;
                foreach (ParticleSystem particle in particlesWater)
                {
                    particle.Stop();
                    particle.Clear();
                }
            }
            public void playParticlesWater(){
                // The particlePlaying flag keeps Play from being reissued on every frame of a
                // transition.
                if(particlePlaying){return;}
                particlePlaying = true;
                foreach (ParticleSystem particle in particlesWater)
                {
                    particle.Play();
                }
            }
            public void stopParticlesWater(){
                if(!particlePlaying){return;}
                particlePlaying = false;
                foreach (ParticleSystem particle in particlesWater)
                {
                    particle.Stop();
                }
            }
        }
        [Serializable]
        public class IceSlice{
            public string name;
            public RibbonRenderer renderer;
            public Spline spline;
            public MeshFilter filter;
            public Color colorOn = Color.white;
            public Color colorOff = Color.white;
            public float speedFactor;
            public float transitionDistance = 5;
            public float transitionTile = 1.25f;
            public ParticleSystem particle;
            public RibbonAttachPoint attachPoint;
            private Color color;
            private float distance;
            /// <summary>
            /// Maps the factor onto a mask distance that runs past both spline ends. For example,
            /// with transitionDistance 5 and a spline of 10, it runs from -5 to 15, so 0.5 gives 5.
            /// </summary>
            private float solidLiquidFactor{
                set{
                    this.color = Color.Lerp(colorOff, colorOn, value);
                    float from = -transitionDistance;
                    float to = spline.totalLength + transitionDistance;
                    distance = Mathf.Lerp(from, to, value);
                }
            }
            public void applySolidLiquidFactor(Geyser _owner, float _solidLiquidFactor){
                solidLiquidFactor = _solidLiquidFactor;
                renderer.uvScroll = new Vector2(speedFactor * _owner.speed, 0);
                renderer.color = color;
                // Mask parameters go through a property block on this renderer rather than into
                // the material.
                var rendererComp = filter.GetComponent<Renderer>();
                MaterialPropertyBlock block = SwingMaterialPropertyBlock.get(rendererComp);
                block.SetFloat(ShaderID._Distance , distance);
                block.SetFloat(ShaderID._MaskTransitionDistance , transitionDistance);
                block.SetFloat(ShaderID._MaskTransitionTile , transitionTile);
                block.SetFloat(ShaderID._MaskTransitionUvFactor , 1f);
                rendererComp.SetPropertyBlock(block);
                if(attachPoint){
                    // The attach point is clamped onto the spline. The particle's x scale is the
                    // renderer width times the spline scale at that point, and particle is only
                    // read when attachPoint is set.
                    attachPoint.distanceOffset = Mathf.Clamp(distance, 0, spline.totalLength);
                    float scale = spline.getScaleAtDistance(attachPoint.distanceOffset);
                    float width = renderer.width;
                    Vector3 scaleVec = particle.transform.localScale;
                    scaleVec.x = width*scale;
                    particle.transform.localScale = scaleVec;
                }
            }
        }
        #endregion slices

        #region seed
        /// <summary>
        /// A crawler is spawned only when this flag is on and spawnCrawlerPrefab is assigned.
        /// </summary>
        public bool spawnCrawler = false;
        [Asset()]
        [DependsOn("spawnCrawler")]
        public CrawlerController spawnCrawlerPrefab;
        public float speedOn;
        public float speedOff = 0;
        public FeedbackPlayer feedbackPlayer;
        /// <summary>
        /// Set only through the solidLiquidFactor setter.
        /// </summary>
        public float speed{get;set;}
        float solidLiquidLerpValue = 0;
        public float solidLiquidFactor{
            get{
                return(solidLiquidLerpValue);
            }
            // Speed lerps between speedOff and speedOn. For example, with speedOn 2 and speedOff
            // 0, a factor of 0.25 gives 0.5. The factor is then pushed into all slices, so
            // waterSlices and iceSlices must be set.
            private set{
                solidLiquidLerpValue = value;
                speed = Mathf.Lerp(speedOff , speedOn, value);
                applySolidLiquidFactor();
            }
        }
        public Transform tipGroup;
        public CarpetCollider iceCollider;
        public WaterfallSpawnAI iceTip;
        /// <summary>
        /// Mesh scaled depending of length of the geyser
        /// </summary>
        public Transform particleScale;
        public RibbonAttachPoint buoancyAttachPoint;
        public WaterBuoyancyArea buoancyArea;
        public Transform tipParticleAttachPoint;
        public Geyser.SizeHandler sizeHandler;
        public Size initSizeOnWinter = Size.High;
        /// <summary>
        /// Becomes true once the spawned crawler is consumed, or when restored from the archive; it
        /// is persisted with the size.
        /// </summary>
        bool spawnConsumed;
        public WaterSlice[] waterSlices;
        public IceSlice[] iceSlices;
        public WaterfallSpawner iceSpawner;
        /// <summary>
        /// Forces the size and refreshes the buoyancy pivot, then forwards the same event to the
        /// crawler named in it, if any.
        /// </summary>
        void IEventListener<GeyserInitEvent>.onEvent(GeyserInitEvent _event)
        {
            sizeHandler.onForceSizeEvent(_event);
            if(buoancyAttachPoint){
                buoancyAttachPoint.forceUpdatePivot();
            }
            if(_event.crawler)
            {
                _event.crawler.gameObject.sendEvent(_event);
            }
        }

        /// <summary>
        /// Order matters: archive state and size first, then the instant solid/liquid factor, then
        /// the optional spawn.
        /// </summary>
        protected override void Start(){
            dummy_Start();
            // Resets the tip particle attach point's local z to 0.
            tipParticleAttachPoint.localPosition = tipParticleAttachPoint.localPosition.z(0);
            this.initState();
            this.initSolidLiquidFactor();
            if(this.spawnCrawlerPrefab && this.spawnCrawler)
            {
                // An archived consumption means no crawler is spawned again.
                if(this.archive.hasPersistent && this.archive.persistent.spawnConsumed)
                {
                    this.spawnConsumed = true;
                    return;
                }
                if(this.buoancyAttachPoint)
                {
                    this.buoancyAttachPoint.forceUpdatePivot();
                }
                // The crawler is created under the geyser's parent and told its geyser and size
                // through an event. Its consumption is then recorded and archived.
                CrawlerController spawnedCrawler = BaseMonoBehaviour.instantiate(this.spawnCrawlerPrefab, this.transform.parent);
                GeyserInitEvent geyserInitData = new GeyserInitEvent();
                geyserInitData.sender = this;
                geyserInitData.crawler = spawnedCrawler;
                geyserInitData.geyser = this;
                geyserInitData.size = this.sizeHandler.size;
                spawnedCrawler.gameObject.sendEvent(geyserInitData);
                spawnedCrawler.onConsumed+=this.onCrawlerConsumed;
            }
        }
        private void onCrawlerConsumed(CrawlerController _crawlerController)
        {
            this.spawnConsumed = true;
            this.writeArchive();
        }
        /// <summary>
        /// Copies the current size and spawn flag into the persistent archive. SizeHandler's size
        /// setter calls it, so it also runs during init.
        /// </summary>
        private void writeArchive()
        {
            this.archive.persistent.size = this.sizeHandler.size;
            this.archive.persistent.spawnConsumed = this.spawnConsumed;
        }
        /// <summary>
        /// spawnConsumed is set before init because the size setter inside init writes both fields.
        /// </summary>
        private void initState(){
            if(archive.hasPersistent){
                spawnConsumed = archive.persistent.spawnConsumed;
                sizeHandler.init(this, archive.persistent.size);
                return;
            }
            spawnConsumed = false;
            sizeHandler.init(this, initSizeOnWinter);
        }
        /// <summary>
        /// Sets the state at once, with no transition: factor 0 and Solid in Winter, 1 and Liquid
        /// otherwise. Going to Liquid starts the flow feedback.
        /// </summary>
        private void initSolidLiquidFactor(){
            bool isWinter = Manager.seasons.season.isWinter();
            this.solidLiquidFactor = (isWinter)?0:1;
            this.goToMolecularState (
                (isWinter)?MolecularState.Solid:MolecularState.Liquid
            );
        }
        /// <summary>
        /// Water slices get the factor and ice slices get its complement. The ice spawner cursor is
        /// that complement times the length cursor; for example, factor 0.25 with cursor 0.5 gives
        /// 0.375, and it is not rebuilt here.
        /// </summary>
        private void applySolidLiquidFactor(){
            foreach (var slice in waterSlices)
            {
                slice.applySolidLiquidFactor(this, solidLiquidFactor);
            }
            {
                float iceSolidLiquidFactor = 1-solidLiquidFactor;
                foreach (var slice in iceSlices)
                {
                    slice.applySolidLiquidFactor(this, iceSolidLiquidFactor);
                }
                if(iceSpawner)
                {
                    this.setIceSpawnerCursor(iceSolidLiquidFactor * ribbon.lengthCursor);
                }
            }
        }
        private void setIceSpawnerCursor(float _cursor, bool _forceRebuildSpawn=false)
        {
            iceSpawner.cursor = _cursor;
            if(_forceRebuildSpawn)
            {
                iceSpawner.forceBuildSpawns();
            }
        }
        #region season transition
        /// <summary>
        /// Freezes on entering Winter and thaws only when leaving Winter; changes between other
        /// seasons keep the molecular state. The size is updated every time.
        /// </summary>
        void onSeasonTransitionEnd(Season _from, Season _to)
        {
            if(_to.isWinter()){
                toFrozenState();
            }else if (_from.isWinter()){
                toLiquidState();
            }
            sizeHandler.onSeasonTransitionEnd(_from, _to);
            writeArchive();
        }
        #endregion


        #region activation
        /// <summary>
        /// Only stops the coroutine; both callers assign a new transitionCoroutine right after.
        /// </summary>
        private void stopCoroutine(){
            if(transitionCoroutine==null){return;}
            StopCoroutine(transitionCoroutine);
        }

        #region molecularState
        /// <summary>
        /// True during either solidLiquidFactorTransition; checkAllActivationDone waits on it.
        /// </summary>
        bool isMolecularStateInTrantition
        {
            get{
                return(
                    molecularState == MolecularState.SolidToLiquid ||
                    molecularState == MolecularState.LiquidToSolid
                );
            }
        }
        private void goToMolecularState(MolecularState _state){
            molecularState = _state;
            feedbackDependingState();
        }
        /// <summary>
        /// Solid stops the flow sound, Liquid plays it, freezing plays froze and stops flow, and
        /// thawing plays unfroze and flow.
        /// </summary>
        private void feedbackDependingState()
        {
            if(!feedbackPlayer)
            {
                return;
            }
            switch(molecularState)
            {
                case(MolecularState.Solid):
                    feedbackPlayer.stop
                        (Feedback.bank.geyser.flow , false);
                    break;
                case(MolecularState.Liquid):
                    feedbackPlayer.play
                        (Feedback.bank.geyser.flow );
                    break;
                case(MolecularState.LiquidToSolid):
                    feedbackPlayer.play
                        (Feedback.bank.geyser.froze );
                    feedbackPlayer.stop
                        (Feedback.bank.geyser.flow , false);
                    break;
                case(MolecularState.SolidToLiquid):
                    feedbackPlayer.play
                        (Feedback.bank.geyser.unfroze );
                    feedbackPlayer.play
                        (Feedback.bank.geyser.flow );
                    break;
            }
        }
        #endregion molecularState

        #region frozen
        private void toLiquidState(){
            // Already liquid or thawing means nothing to do, so a repeated call does not restart
            // the transition.
            if( molecularState == MolecularState.Liquid ||
                molecularState == MolecularState.SolidToLiquid)
            {
                return;
            }
            if(feedbackPlayer){
                feedbackPlayer.play
                    (Feedback.bank.geyser.unfroze);
            }
            stopCoroutine();
            transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(false, 1f));
        }
        private void toFrozenState(){
            // Already solid or freezing means nothing to do.
            if( molecularState == MolecularState.Solid ||
                molecularState == MolecularState.LiquidToSolid)
            {
                return;
            }
            stopCoroutine();
            // The ice spawner is reseeded before the factor starts falling.
            if(iceSpawner){
                iceSpawner.reseed();
            }
            if(feedbackPlayer){
                feedbackPlayer.play
                    (Feedback.bank.geyser.froze);
            }
            transitionCoroutine = StartCoroutine(solidLiquidFactorTransition(true, 1f));
        }
        #endregion

        MolecularState molecularState;
        Coroutine transitionCoroutine;

        /// <summary>
        /// Lerps the factor linearly over _time. For example, thawing over 1 s gives 0.25 after
        /// 0.25 s. The final pass sets exactly 0 or 1 before the end state is entered.
        /// </summary>
        IEnumerator solidLiquidFactorTransition(bool _froze, float _time){
            float from = (_froze)?1:0;
            float to = (_froze)?0:1;
            goToMolecularState
                (_froze?MolecularState.LiquidToSolid:MolecularState.SolidToLiquid);
            float timeLeft = _time;
            bool done = false;
            while(!done){
                timeLeft-=Time.deltaTime;
                if(timeLeft<0){
                    timeLeft = 0;
                    done = true;
                }
                solidLiquidFactor = Mathf.Lerp(from, to, 1f - timeLeft/_time);
                if(!done){
                    yield return null;
                }
            }
            transitionCoroutine = null;
            goToMolecularState
                (_froze?MolecularState.Solid:MolecularState.Liquid);
        }
        #endregion


        #region explode
        /// <summary>
        /// Only a non-fullscreen Enter on a fully solid geyser breaks the tip; a geyser that is
        /// still freezing ignores it.
        /// </summary>
        void IEventListener<ExplosionStim>.onEvent(ExplosionStim _stim)
        {
            if(_stim.state != StimEventState.Enter)
            {
                return;
            }

            if(_stim.fullscreen)
            {
                return;
            }
            if(molecularState!=MolecularState.Solid){
                return;
            }

            this.sizeHandler.explode();
        }
        #endregion

        /// <summary>
        /// Winter asks for activation only while fully Liquid, not while freezing. Other seasons
        /// ask while fully Solid or while the size differs from that season's size. Everything else
        /// is discarded.
        /// </summary>
        ActivableGpeQueryResult IActivableGpe.queryActivation()
        {
            Season season = Manager.seasons.season;
            switch(season){
                case(Season.Winter):{
                    if(molecularState == MolecularState.Liquid){
                        return ActivableGpeQueryResult.SeasonActivation;
                    }
                } break;

                case(Season.Spring):
                case(Season.Summer):
                case(Season.Autumn):{
                    if(
                        molecularState == MolecularState.Solid ||
                        !sizeHandler.sizeMatch(season)
                    ){
                        return(ActivableGpeQueryResult.SeasonActivation);
                    }
                } break;
                default:
                    break;
            }
            return(ActivableGpeQueryResult.Discard);
        }
        /// <summary>
        /// Only season activations are handled; any other activator returns at once.
        /// </summary>
        void IActivableGpe.onActivation(GpeActivator _activator, Action _activationDoneCallback)
        {
            if(_activator.activationType != GpeActivator.ActivationType.Season)
            {
                return;
            }
            Season season = _activator.season;
            switch(season){
                case(Season.Winter):{
                    toFrozenState();
                    sizeHandler.applySeasonEffect(season);
                } break;

                case(Season.Spring):
                case(Season.Summer):
                case(Season.Autumn):{
                    toLiquidState();
                    sizeHandler.applySeasonEffect(season);
                } break;
                default:
                    break;
            }
            // Persists, then waits for both the freeze/thaw and the resize before reporting done.
            this.writeArchive();
            StartCoroutine(this.checkAllActivationDone(_activationDoneCallback));
        }

        /// <summary>
        /// Polls once per frame. In Winter no resize runs, so only the molecular transition is
        /// awaited.
        /// </summary>
        IEnumerator checkAllActivationDone(Action _activationDoneCallback)
        {
          while(this.isMolecularStateInTrantition || this.sizeHandler.isInTransition
            )
          {
            yield return Wait.forNextFrame;
          }
          _activationDoneCallback.Invoke();
        }
        /// <summary>
        /// Activation is never cancelled.
        /// </summary>
        bool IActivableGpe.shouldCancelActivation(GpeActivator _activator){
            return(false);
        }
        #endregion

    }



}
