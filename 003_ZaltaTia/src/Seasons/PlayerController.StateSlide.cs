/*
 * Declares the private slideSpeed field of the partial slide state class.
 */
using System;
using FarseerPhysics.Common;
using Swing;
using ZaltaTia;
using ZaltaTia.Seasons;
using Swing.Farseer;
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public partial class PlayerController : BaseMonoBehaviour<PlayerController>
    {
        [Serializable]
        protected partial class StateSlide : State
        {
            private float slideSpeed;
        }
    }
}
