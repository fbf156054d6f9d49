/*
 * Each frame calls Dispose on two empty disposable structs, one through a public method and one
 * through an explicit interface implementation reached by a cast.
 */
using System;
using UnityEngine;

public class TestDisposeScript : MonoBehaviour
{
	public struct DisposableStructPublic : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public struct DisposableStructExplicit : IDisposable
	{
		void IDisposable.Dispose()
		{
		}
	}

	protected void Update()
	{
		DisposableStructPublic disposableStructPublic = default(DisposableStructPublic);
		try
		{
		}
		finally
		{
			disposableStructPublic.Dispose();
		}
		try
		{
		}
		finally
		{
			((IDisposable)default(DisposableStructExplicit)).Dispose();
		}
	}
}
