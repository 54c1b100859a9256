/*
 * Drives a ship's trail renderer and particle system. While fury mode is on, it also tracks the
 * trail as a polyline of world points sampled every 2 units. In that mode, each FixedUpdate adds a
 * point at the trail start and drops the oldest point once the summed length passes the maximum.
 * It then tests each segment with a rotated box overlap against the fury spawn layer and raises
 * CollidedWithRocket for each Rocket found. Turning fury on sets the maximum to the renderer's
 * current drawn length, and turning it off clears the points.
 */
using System;
using System.Collections.Generic;
using Selbevex.Scripts.Controllers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Selbevex.Scripts.Entities.Avatars.Components 
{
    public class Trail : MonoBehaviour
    {
        private readonly Vector2 UpVec = new Vector2(0, 1);
        [SerializeField]
        private Transform _trailStart;
        /// <summary>
        /// Holds the newest point first: AddFirst pushes at the head and the oldest point is
        /// removed from the tail.
        /// </summary>
        private LinkedList<Vector2> _vertices;
        private float _edgeLength = 2.0f;
        private float _maxLength = 25.0f;
        private float _width = 0.5f;
        private float _edgeSqrd;
        /// <summary>
        /// Sum of the segment lengths between stored points, not counting the segment to the live
        /// start point.
        /// </summary>
        private float _currentLength;
        private bool _isCollisionsOn;

        private TrailRenderer _trailRenderer;

        private ParticleSystem _particleSystem;

        private Collider2D[] _colBuffer = new Collider2D[10];

        private float _defaultLifeTime;
        
        public event Action<Rocket> CollidedWithRocket;

        private void Start()
        {
            // Reading the property here caches _particleSystem, which the Set methods below depend
            // on.
            _defaultLifeTime = ParticleSystem.main.startLifetimeMultiplier;
            _edgeSqrd = _edgeLength * _edgeLength;
            if (_trailStart == null)
            {
                _trailStart = transform;
            }
        }

        private void FixedUpdate()
        {
            if (_isCollisionsOn)
            {
                UpdateTrail();
                CheckCollisions();
            }
        }

        public ParticleSystem ParticleSystem
        {
            get
            {
                if (_particleSystem == null)
                {
                    _particleSystem = GetComponent<ParticleSystem>();
                }

                return _particleSystem;
            }
        }

        public TrailRenderer TrailRenderer
        {
            get
            {
                if (_trailRenderer == null)
                {
                    _trailRenderer = GetComponent<TrailRenderer>();
                }

                return _trailRenderer;
            }
        }

        public void ToggleFuryMode(bool on)
        {
            ToggleCollisions(on);
        }

        private void ToggleCollisions(bool on)
        {
            _isCollisionsOn = on;
            if (!on)
            {
                if (_vertices != null)
                {
                    _vertices.Clear();
                }
                _currentLength = 0.0f;
            } else if (_vertices == null)
            {
                _vertices = new LinkedList<Vector2>();
            }

            // The field is set only after the TrailRenderer property has been read; until a
            // renderer is cached, _maxLength keeps its previous value.
            if (_trailRenderer)
            {
                float trailLength = 0.0f;
                var positions = new Vector3[_trailRenderer.positionCount];
                int len = _trailRenderer.GetPositions(positions);
                // Sums the distances between consecutive renderer points; with zero or one point
                // the length is 0, so any stored segment exceeds it.
                for (int i = 0; i < len - 1; ++i)
                {
                    trailLength += Vector3.Distance(positions[i], positions[i + 1]);                    
                }
                
                Debug.Log("Max trail len is set to " + trailLength );
                _maxLength = trailLength;
            }
        }

        private void UpdateTrail()
        {
            var currentPosition = (Vector2)_trailStart.position;

            if (_vertices.Count > 0)
            {
                float currentSqrDist = Vector2.SqrMagnitude(currentPosition - _vertices.First.Value);
                // With _edgeSqrd at 4, moving 2.5 units from the newest point adds a point with
                // delta 2.5; smaller moves add nothing.
                if (currentSqrDist >= _edgeSqrd)
                {
                    PushVertex(currentPosition, Mathf.Sqrt(currentSqrDist));
                }

                // At most one point is removed per step, so the length can stay over the maximum
                // for several steps after a long move.
                if (_currentLength > _maxLength)
                {
                    PopLastVertex();
                }
            }
            else
            {
                // The first point adds no length because PushVertex only counts deltas when a
                // point already exists.
                PushVertex(_trailStart.position, 0);
            }
        }

        private void CheckCollisions()
        {
            if (_vertices.Count == 0)
            {
                return;
            }

            // The set is created fresh on each check, so a rocket touching several segments is
            // reported once per step but can be reported again on later steps.
            var checkedRockets = new HashSet<Rocket>();
            
            CheckSegment(_trailStart.position, _vertices.First.Value, checkedRockets);
            // Stops at the oldest point, since each pass pairs a point with the next one.
            for (var v = _vertices.First; v.Next != null; v = v.Next)
            {
                CheckSegment(v.Value, v.Next.Value, checkedRockets);
            }
        }

        private void CheckSegment(Vector2 start, Vector2 end, HashSet<Rocket> checkSet)
        {
            var rectVec = (end - start);
            var center = new Vector2((end.x + start.x) * 0.5f, (end.y + start.y) * 0.5f);
            float height = rectVec.magnitude;
            // Example: start (0,0) and end (3,4) give center (1.5,2), height 5 and an angle of
            // about -36.9 degrees, which turns the box's up axis onto the segment.
            float angle = Vector2.SignedAngle(UpVec, rectVec);

            // The buffer size limits each segment to at most 10 returned colliders.
            var colNum = Physics2D.OverlapBoxNonAlloc(center, new Vector2(_width, height), angle, _colBuffer,
                1 << (int)GameLayersEnum.FurySpawn);
            if (colNum > 0)
            {
                for (int i = 0; i < colNum; ++i)
                {
                    var rocket = _colBuffer[i].GetComponent<Rocket>();
                    if (rocket && !checkSet.Contains(rocket))
                    {
                        CollidedWithRocket?.Invoke(rocket);
                        checkSet.Add(rocket);
                    }
                }
            }
        }

        private void PushVertex(Vector2 v, float delta)
        {
            if (_vertices.Count > 0)
            {
                _currentLength += delta;
            }
            _vertices.AddFirst(v);
        }

        private void PopLastVertex()
        {
            if (_vertices.Count > 1)
            {
               // Subtracts the oldest segment before removing its point, so _currentLength stays
               // equal to the sum of the stored segments.
               _currentLength -= Vector2.Distance(_vertices.Last.Value, _vertices.Last.Previous.Value);
            }
            if (_vertices.Count > 0)
            {
                _vertices.RemoveLast();
            }          
        }

        public void SetEmissionRateOverDistanceMultiplier(float multiplier)
        {
            // Uses the cached field, so this does nothing until the ParticleSystem property has
            // been read; the same holds for the other particle setters.
            if (_particleSystem)
            {
                var emission = _particleSystem.emission;
                // The multiplier compounds: two calls with 2 give four times the original rate.
                emission.rateOverDistanceMultiplier *= multiplier;
            }
        }

        public void SetMaxParticlesMultiplier(float multiplier)
        {
            if (_particleSystem)
            {
                var main = _particleSystem.main;
                // Truncates toward zero: 100 × 0.75 gives 75 and 3 × 0.5 gives 1.
                main.maxParticles = (int)(main.maxParticles * multiplier);
            }
        }
        
        public void UpdateLifeTime(bool isInFury,float speed)
        {
            if (_particleSystem)
            {
                var main = _particleSystem.main;
                // In fury mode, particles live as long as the ship takes to cover the trail
                // length, for example 25 / 10 = 2.5 s.
                if (isInFury)
                    main.startLifetimeMultiplier = _maxLength / speed;
                else
                    main.startLifetimeMultiplier = _defaultLifeTime;
            }
        }
        
        public void SetEmissionRateOverTimeMultiplier(float multiplier)
        {
            if (_particleSystem)
            {
                var emission = _particleSystem.emission;
                emission.rateOverTimeMultiplier *= multiplier;
            }
        }

        public void SetEmissionBurstCount(int burstCount)
        {
            if (_particleSystem)
            {
                var emission = _particleSystem.emission;
                emission.burstCount = burstCount;
            }
        }
        
        public void SetColor(Color color)
        {
            if (TrailRenderer != null)
            {
                TrailRenderer.startColor = color;
                TrailRenderer.endColor = color;
            }

            if (ParticleSystem != null)
            {
                var main = ParticleSystem.main;
                main.startColor = color;
            }
        }

        public void OpenTrail()
        {
            if (TrailRenderer != null)
            {
                // Clearing first discards points left over from before the trail was stopped.
                TrailRenderer.Clear();
                TrailRenderer.enabled = true;
            }

            if (ParticleSystem != null)
            {
                ParticleSystem.Clear();
                ParticleSystem.Play();
            }
        }
        
        public void StopTrail()
        {
            if (TrailRenderer != null)
            {
                TrailRenderer.Clear();
                TrailRenderer.enabled = false;
            }

            if (ParticleSystem != null)
            {
                ParticleSystem.Stop();
            }
        }
    }
}
