/*
 * Stand-in for the Unity engine: UnityEngine.DefaultExecutionOrder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) {  }
    }
}
