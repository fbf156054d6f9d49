using UnityEngine;
using ZaltaTia;
using ZaltaTia.Seasons;

namespace ZaltaTia.Seasons {
}
