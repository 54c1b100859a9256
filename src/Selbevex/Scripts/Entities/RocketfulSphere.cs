/*
 * An Enemy subclass that adds no members of its own.
 */
using Selbevex.Scripts.Controllers;
using UnityEngine;

namespace Selbevex.Scripts.Entities
{
    public class RocketfulSphere : Enemy
    {
    }
}
