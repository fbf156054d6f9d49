/*
 * Applies a feedback change that stops and clears the skipPlay systems and starts the instantPlay
 * systems at once, zeroing any start delay when reduceDelay is set.
 */
using UnityEngine;
using Object = UnityEngine.Object;
namespace ZaltaTia.Seasons {
public abstract class FeedbackParticleInstantPlayModifier : FeedbackModifier {
public ParticleSystem[] skipPlay;
public ParticleSystem[] instantPlay;
public bool reduceDelay = true;
public override void apply(){
foreach(var partSys in skipPlay){
partSys.Stop();
partSys.Clear();
}
foreach(var partSys in instantPlay){
if(reduceDelay && partSys.startDelay > 0){
partSys.startDelay = 0;
}
partSys.Play();
}
}
}
}
