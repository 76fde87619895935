/*
 * A serializable pair of a name and a GameObject reference, with no behaviour of its own.
 */
using System;
using UnityEngine;

namespace SonicDash.UI
{
    [Serializable]
    public class NamedReference
    {
        public string m_referenceName;

        public GameObject m_referenceValue;
    }
}
