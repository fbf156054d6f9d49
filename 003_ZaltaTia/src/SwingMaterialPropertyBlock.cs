/*
 * Shares one MaterialPropertyBlock per owner hash code through a static, lock-guarded dictionary,
 * so wrappers built for the same renderer edit the same block. Each wrapper adds one reference
 * when built and its finalizer removes one, dropping the entry once the count reaches zero. The
 * static get returns or creates a block without counting a reference. The Set and Get methods
 * forward to the shared block, and their string overloads convert names through
 * Shader.PropertyToID.
 */
using System.Collections.Generic;
using UnityEngine;


using _intX = Swing.IntExtensions;
using _list = Swing.ListExtensions;
using _transform = Swing.TransformExtensions;

namespace ZaltaTia
{
    public class SwingMaterialPropertyBlock
    {
		/// <summary>
		/// Keyed by hash code alone, so owners with equal hash codes share one block.
		/// </summary>
		static readonly Dictionary<int, PropertyBlockData> propertyBlocks = new Dictionary<int, PropertyBlockData>(100);
		
		protected class PropertyBlockData
		{
			public MaterialPropertyBlock propertyBlock;
			public int refCount { get; set; }
		}
		
		/// <summary>
		/// An entry created here starts at refCount 0 and is removed only when a counted wrapper
		/// for the same key is finalized.
		/// </summary>
		public static MaterialPropertyBlock get(Renderer _owner)
		{
            PropertyBlockData data;

            int ownerHashCode = _owner.GetHashCode();

			lock(propertyBlocks)
			{
				if(propertyBlocks.TryGetValue(ownerHashCode, out data) == false)
				{
					data = new PropertyBlockData()
					{
						propertyBlock = new MaterialPropertyBlock()
					};

					propertyBlocks.Add(ownerHashCode, data);
				}
			}

			return data.propertyBlock;
		}
		
		readonly int id;
		readonly PropertyBlockData data;
		public readonly MaterialPropertyBlock block;
		
		public SwingMaterialPropertyBlock(Renderer _owner) : this(_owner.GetHashCode())
		{
		}
		
		/// <summary>
		/// Example: two wrappers for one renderer give refCount 2; finalizing one leaves 1 and
		/// keeps the entry, and finalizing the second drops it to 0 and removes it.
		/// </summary>
		public SwingMaterialPropertyBlock(int _ownerHashCode)
		{
			this.id = _ownerHashCode;

			lock(propertyBlocks)
			{
				if(propertyBlocks.TryGetValue(this.id, out this.data) == false)
				{
					this.data = new PropertyBlockData()
					{
						propertyBlock = new MaterialPropertyBlock()
					};
					propertyBlocks.Add(this.id, this.data);
				}
				
				++this.data.refCount;
			}
			this.block = this.data.propertyBlock;
		}
		
		/// <summary>
		/// Runs on the finalizer thread at a time chosen by the garbage collector; the lock keeps
		/// this removal from racing with constructors or get.
		/// </summary>
		~SwingMaterialPropertyBlock()
		{
			lock(propertyBlocks)
			{
				--this.data.refCount;
				
				if(this.data.refCount <= 0)
				{
					propertyBlocks.Remove(this.id);
				}
			}
		}
		
		public void SetFloat(int _nameID, float _value)
		{
			this.block.SetFloat(_nameID, _value);
		}
		
		/// <summary>
		/// Each string overload looks up the property ID on every call; the int overloads skip that
		/// lookup.
		/// </summary>
		public void SetFloat(string _name, float _value)
		{
			this.block.SetFloat(Shader.PropertyToID(_name), _value);
		}
		
		public void SetVector(int _nameID, Vector4 _value)
		{
			this.block.SetVector(_nameID, _value);
		}
		
		public void SetVector(string _name, Vector4 _value)
		{
			this.block.SetVector(Shader.PropertyToID(_name), _value);
		}
		
		public void SetColor(int _nameID, Color _value)
		{
			this.block.SetColor(_nameID, _value);
		}
		
		public void SetColor(string _name, Color _value)
		{
			this.block.SetColor(Shader.PropertyToID(_name), _value);
		}
		
		public void SetMatrix(int _nameID, Matrix4x4 _value)
		{
			this.block.SetMatrix(_nameID, _value);
		}
		
		public void SetMatrix(string _name, Matrix4x4 _value)
		{
			this.block.SetMatrix(Shader.PropertyToID(_name), _value);
		}
		
		public void SetTexture(int _nameID, Texture _value)
		{
			this.block.SetTexture(_nameID, _value);
		}
		
		public void SetTexture(string _name, Texture _value)
		{
			this.block.SetTexture(Shader.PropertyToID(_name), _value);
		}
		
		public float GetFloat(int _nameID)
		{
			return this.block.GetFloat(_nameID);
		}
		
		public float GetFloat(string _name)
		{
			return this.block.GetFloat(Shader.PropertyToID(_name));
		}
		
		public Vector4 GetVector(int _nameID)
		{
			return this.block.GetVector(_nameID);
		}
		
		public Vector4 GetVector(string _name)
		{
			return this.block.GetVector(Shader.PropertyToID(_name));
		}
		
		/// <summary>
		/// Colors are read as vectors and converted to Color implicitly.
		/// </summary>
		public Color GetColor(int _nameID)
		{
			return this.block.GetVector(_nameID);
		}
		
		public Color GetColor(string _name)
		{
			return this.block.GetVector(Shader.PropertyToID(_name));
		}
		
		public Matrix4x4 GetMatrix(string _name)
		{
			return this.block.GetMatrix(Shader.PropertyToID(_name));
		}
		
		public Matrix4x4 GetMatrix(int _nameID)
		{
			return this.block.GetMatrix(_nameID);
		}
		
		public Texture GetTexture(string _name)
		{
			return this.block.GetTexture(Shader.PropertyToID(_name));
		}

		public Texture GetTexture(int _nameID)
		{
			return this.block.GetTexture(_nameID);
		}
	}
}
