using UnityEngine;

namespace ZaltaTia.Seasons {
}
