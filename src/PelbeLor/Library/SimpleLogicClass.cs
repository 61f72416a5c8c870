using UnityEngine;

namespace PelbeLor.Library
{
}
