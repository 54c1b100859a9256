/*
 * Avatar subtype that adds no members or behavior of its own.
 */
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.DataContainers.CustomizationItems;
using Selbevex.Scripts.Interfaces;
using UnityEngine;

namespace Selbevex.Scripts.Entities.Avatars 
{
    public  class Ship : Avatar
    {
        
    }
}
