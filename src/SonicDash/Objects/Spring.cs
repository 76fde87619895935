/*
 * Manages pooled springs that either arc a bounced object or push it in a straight line toward a
 * target object. Spawn deep-copies a template into a pooled instance and adds it to a static list.
 * FixUp later repoints each directional spring's target from the template's object to the spawned
 * copy in the same section, and Despawn resets the spring and removes it from the list.
 * BounceObject starts a directional move, and Update advances it each frame until the object stops
 * getting closer, then notifies the object by message.
 */
namespace SonicDash.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using SonicDash.Templates;
    using SonicDash.Track;
    using SonicDash.Utils;
    using UnityEngine;

    [RequireComponent(typeof(TrackObject))]
    public class Spring : MonoBehaviour, Visitable
    {
        private static nwPrefabPool.PoolIdentifier s_springPool;
        /// <summary>
        /// Every spawned spring that has not been despawned. FixUp walks this list.
        /// </summary>
        private static List<Spring> s_springList = new List<Spring>(10);
        /// <summary>
        /// Unit direction from the bounced object to the target, fixed when the bounce starts.
        /// </summary>
        private Vector3 m_directionalBounceDirection = Vector3.zero;
        private float m_directionalBounceTime;
        /// <summary>
        /// The object being moved. Null means no directional bounce is in progress.
        /// </summary>
        private GameObject m_directionalBounceTarget;
        private TrackObject m_trackObject;
        [SerializeField]
        private Type m_type = Type.Directional;
        [SerializeField]
        private GameObject m_directionalTarget;
        [SerializeField]
        private SonicDash.Track.Track.Type m_targetLevel;
        [SerializeField]
        private int m_numSegmentsToSpawn = 1;
        [SerializeField]
        private TemplateSection m_sectionToSpawn;
        /// <summary>
        /// Speed as a function of seconds since the bounce started.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_travelPattern;

        public void Accept(SonicDash.Utils.Visitor vistior)
        {
            vistior.Visit<Spring>(this);
        }

        public int NumSegmentsToSpawn =>
            this.m_numSegmentsToSpawn;

        public TemplateSection SectionToSpawn =>
            this.m_sectionToSpawn;

        public static Spring Spawn(Spring source, nwPrefabPool prefabPool, Transform parent, TrackSection trackSection)
        {
            if (s_springPool == null)
            {
                s_springPool = prefabPool.GetPool("Spring");
            }
            Spring component = prefabPool.Spawn(s_springPool).GetComponent<Spring>();
            Utilities.DeepCopy<Spring>(source, component);
            component.transform.parent = parent.transform;
            component.transform.localPosition = Vector3.zero;
            component.transform.localRotation = Quaternion.identity;
            component.m_trackObject = component.GetComponent<TrackObject>();
            // Gives the TrackObject the template object and the section, which FixUp matches
            // against later.
            component.m_trackObject.OnSpawned(source.gameObject, trackSection);
            s_springList.Add(component);
            return component;
        }

        public static void Despawn(Spring spring, nwPrefabPool prefabPool)
        {
            spring.Reset();
            s_springList.Remove(spring);
        }

        /// <summary>
        /// Targets copied from a template still point at the template's objects. For each spring
        /// that is not yet fixed up and not Arcing, the spawned object in the same section whose
        /// Source is that target replaces it, and the spring is marked FixedUp. A spring with no
        /// match stays unfixed and is tried again on the next call.
        /// </summary>
        public static void FixUp(List<TrackObject> trackObjects)
        {
            for (int i = 0; i < s_springList.Count; i++)
            {
                Spring item = s_springList[i];
                if (!item.m_trackObject.FixedUp && (item.m_type != Type.Arcing))
                {
                    for (int j = 0; j < trackObjects.Count; j++)
                    {
                        if (trackObjects[j].Section == item.m_trackObject.Section)
                        {
                            if ((item.m_directionalTarget != null) && (item.m_directionalTarget.gameObject == trackObjects[j].Source))
                            {
                                item.m_directionalTarget = trackObjects[j].gameObject;
                                item.m_trackObject.FixedUp = true;
                            }
                        }
                    }
                }
            }
        }

        public SonicDash.Track.Track.Type TargetLevel =>
            this.m_targetLevel;

        public Type SpringType =>
            this.m_type;

        public void BounceObject(GameObject bouncedObject)
        {
            if (this.m_type != Type.Arcing)
            {
                this.m_directionalBounceTime = 0f;
                this.m_directionalBounceTarget = bouncedObject;
                // Uses the positions at the moment of the bounce. The direction is not recomputed
                // later, so a target that moves is not followed.
                this.m_directionalBounceDirection = (this.m_directionalTarget.transform.position - bouncedObject.transform.position).normalized;
            }
        }

        public LightweightTransform GetEndOfSpringBounce()
        {
            // Returns a copy of this transform with x set to 0, y taken from the rail spawn point,
            // and z advanced by the rail point's z.
            LightweightTransform transform = new LightweightTransform(base.transform);
            Vector3 relativePointToSpawnRails = TracksManager.Instance.GetRelativePointToSpawnRails();
            transform.Location = new Vector3(0f, relativePointToSpawnRails.y, transform.Location.z + relativePointToSpawnRails.z);
            return transform;
        }

        public void Reset()
        {
            this.m_directionalBounceTarget = null;
        }

        private void Update()
        {
            if ((this.m_type != Type.Arcing) && (this.m_directionalBounceTarget != null))
            {
                // Curve time advances by TimeDelta.Independent, while the distance moved per frame
                // uses TimeDelta.Delta.
                this.m_directionalBounceTime += TimeDelta.Independent;
                float speed = this.m_travelPattern.Evaluate(this.m_directionalBounceTime);
                float distanceSq = (this.m_directionalTarget.transform.position - this.m_directionalBounceTarget.transform.position).sqrMagnitude;
                Vector3 step = this.m_directionalBounceTarget.transform.position + (this.m_directionalBounceDirection * (speed * TimeDelta.Delta));
                // Compares squared distances, so no square root is needed. A step is applied only
                // if it ends strictly nearer the target. The first step that would not ends the
                // traversal without moving, sends DirectionalSpringTraversalFinished to the object
                // and clears the bounce.
                if ((this.m_directionalTarget.transform.position - step).sqrMagnitude < distanceSq)
                {
                    this.m_directionalBounceTarget.transform.position = step;
                }
                else
                {
                    this.m_directionalBounceTarget.SendMessage("DirectionalSpringTraversalFinished");
                    this.Reset();
                }
            }
        }

        private void OnDrawGizmos()
        {
            if ((this.m_type != Type.Arcing) && (this.m_directionalTarget != null))
            {
                // In edit mode the line is always drawn. While playing it is drawn only after
                // FixUp, so it points at the spawned target. isPlaying is tested first, so
                // m_trackObject, which only Spawn sets, is not read in edit mode.
                if (!Application.isPlaying || this.m_trackObject.FixedUp)
                {
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(base.transform.position, this.m_directionalTarget.transform.position);
                }
            }
        }

        public enum Type
        {
            Arcing,
            Directional
        }
    }
}
