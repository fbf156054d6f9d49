/*
 * Spawns particle systems on renderers so that they emit from each renderer's shape. Each prefab
 * is instantiated under each renderer, and its shape module is pointed at the renderer's mesh, or
 * at a mesh built from the sprite for sprite renderers. A small state machine drives this: play
 * spawns instances on first use and plays them, a normal stop halts emission, and an instant stop
 * or destruction destroys the instances and the built meshes.
 */
using System;
using System.Collections.Generic;
using ZaltaTia;
using UnityEngine;
using Object = UnityEngine.Object;
namespace ZaltaTia.Seasons {
public abstract class RendererParticleSpawner : BaseMonoBehaviour {
[Serializable]
public class RendererParticleEmitter {
///<summary> The renderers parts used to emit particles </summary>
[Tooltip("The renderers parts used to emit particles")]
public Renderer[] rendererEmitters;
[Asset]
public ParticleSystem[] particleSystemPrefabs;
public bool includeChildren;
}

public RendererParticleEmitter[] renderersEmitters;

[CanBeNull]
private List<Mesh> allocatedMeshes;

/// <summary>
/// Meshes built from sprites belong to this component and are destroyed here, with the particle
/// instances.
/// </summary>
void destroyAllocatedMeshes(){
if(allocatedMeshes == null) return;
foreach(var mesh in allocatedMeshes){
if(mesh){
var meshToDestroy = mesh;
destroy(ref meshToDestroy);
}
}
allocatedMeshes.Clear();
}
private Mesh allocateMeshFromSprite(SpriteRenderer _spriteRenderer){
var sprite = _spriteRenderer.sprite;
// Sprite.triangles is a ushort array, so it is copied into an int array for the mesh, and the 2D
// vertices are widened to Vector3 with a z of 0.
var intTriangles = sprite.triangles;
var triangles = new int[intTriangles.Length];
for(var triIdx = 0;triIdx < intTriangles.Length;triIdx++){
triangles[triIdx] = intTriangles[triIdx];
}
var vertices2D = sprite.vertices;
var vertices = new Vector3[vertices2D.Length];
for(var vIdx = 0;vIdx < vertices.Length;vIdx++){
vertices[vIdx] = vertices2D[vIdx];
}
var spriteMesh = new Mesh{
vertices = vertices,
triangles = triangles,
};
spriteMesh.RecalculateBounds();
if(allocatedMeshes == null){
allocatedMeshes = new List<Mesh>();
}
// Every call creates a new mesh, so one sprite renderer with two prefabs gets two meshes, all
// tracked here for destroyAllocatedMeshes.
allocatedMeshes.Add(spriteMesh);
return spriteMesh;
}

#region Child particles instances
private readonly List<ParticleSystem> particleInstances = new List<ParticleSystem>();
#endregion

#region Emission control
public void play(){
goToState(State.Playing,false);
}
public void stop(bool _instant = false){
goToState(State.Stoping,_instant);
}
#endregion

#region State
protected enum State{
Invalid,
Playing,
Stoping,
Destroyed
}

private State state;
private void goToState(State _state,bool _instant = false){
// Repeated requests for the current state do nothing, so calling play twice neither spawns nor
// restarts twice.
if(state == _state) return;
state = _state;

switch(state){
case State.Destroyed:{
destroyParticleInstances();
destroyAllocatedMeshes();
break;
}
case State.Stoping:{
if(_instant){
// An instant stop goes straight on to Destroyed, so the instances are removed instead of letting
// live particles finish.
goToState(State.Destroyed,false);
return;
}

stopParticles();
break;
}
case State.Playing:{
// Instances are spawned only when the list is empty, which is the case on the first play and after
// Destroyed has cleared it.
if(particleInstances.isNullOrEmpty()){
spawnParticles();
}

playParticles();
break;
}
}

}
#endregion

protected override void OnDestroy(){
base.OnDestroy();

goToState(State.Destroyed,false);
destroyAllocatedMeshes();
}
private void destroyParticleInstances(){

for(int i = 0;i < particleInstances.Count;i++){
var part = particleInstances[i];
if(!part) continue;

var sysGO = part.gameObject;
destroy(ref sysGO);
}

particleInstances.Clear();

}
private void spawnParticles(){
foreach(var emitter in renderersEmitters){

foreach(var renderer in emitter.rendererEmitters){
foreach(var prefab in emitter.particleSystemPrefabs){

// With 2 renderers and 3 prefabs in an emitter, this creates 6 instances, each parented to its
// renderer.
var psInstance = instantiate(prefab,renderer.transform);
var spriteRenderer = renderer as SpriteRenderer;
var currentMesh = spriteRenderer != null ? allocateMeshFromSprite(spriteRenderer) : renderer.sharedMesh();
initParticleSystem(psInstance,currentMesh);
if(emitter.includeChildren){
// GetComponentsInChildren also returns the root system, so with includeChildren every system in
// the prefab gets the same mesh shape.
var childs = psInstance.GetComponentsInChildren<ParticleSystem>();
foreach(var child in childs){
initParticleSystem(child,currentMesh);
}
}

particleInstances.Add(psInstance);

}
}

}
}
private void initParticleSystem(ParticleSystem _ps,Mesh _mesh){
// Resetting the local transform puts the emitter exactly on the renderer, and DontSave keeps the
// spawned objects out of saved scenes.
_ps.transform.localPosition = Vector3.zero;
_ps.transform.localScale = Vector3.one;
_ps.transform.localRotation = Quaternion.identity;
_ps.gameObject.hideFlags = HideFlags.DontSave;

_ps.Stop();
var shape = _ps.shape;
shape.shapeType = ParticleSystemShapeType.Mesh;
shape.mesh = _mesh;
shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;
}
private void playParticles(){
for(int i = 0;i < particleInstances.Count;i++){
var part = particleInstances[i];
if(!part) continue;

part.Play();
}
}
private void stopParticles(){
for(int i = 0;i < particleInstances.Count;i++){
var part = particleInstances[i];
if(!part) continue;

part.Stop();
}
}

#region In Editor Debug Features
public void ANM_playParticlesOnPuppet(){
if(!Application.isPlaying) return;

goToState(State.Playing,false);
}
public void ANM_stopParticlesOnPuppet(){
if(!Application.isPlaying) return;

goToState(State.Stoping,false);
}
#endregion
}
}
