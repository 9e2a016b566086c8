/*
 * Models a ballistic path where gravity acts only on the y axis. Compute or StartFrom sets the
 * start point and initial velocity. GetPosition and GetVelocity then evaluate the path at any time
 * since launch from that shared state, so one of the two setters must run before either is read.
 */
using Ixbelor.Utils;
using UnityEngine;

namespace PlantsGame.Throwables
{
    internal class ProjectileTrajectory
    {
        public float Gravity { get; set; } = -1;
        private Vector3 _v0; 
        private Vector3 _start;

        public Vector3 GetPosition(float time)
        {
            var pos = _start + _v0 * time;
            pos.y += .5f * Gravity * time * time;
            return pos;
        }

        public Vector3 GetVelocity(float time)
        {
            var velocity = _v0;
            velocity.y += Gravity * time;
            return velocity;
        }
        
        public void Compute(Vector3 start, Vector3 target, float horizontalSpeed)
        {
            _start = start;
            var diff = target - start;
            var yDiff = diff.y;
            Vector2 horizontal = diff.XZ();
            var horDist = horizontal.magnitude;
            // Divides by the distance so the direction has unit length, which makes the xz speed
            // exactly horizontalSpeed; the world z velocity is taken from the 2D vector's y
            // component.
            horizontal /= horDist;
            
            _v0.x = horizontal.x * horizontalSpeed;
            _v0.z = horizontal.y * horizontalSpeed;
            var totalTime = horDist / horizontalSpeed;
            // Solves start.y + v0.y*T + 0.5*Gravity*T² = target.y for v0.y, with T the horizontal
            // travel time. For example, horDist 4 and speed 2 give T = 2, and with Gravity -1 and
            // yDiff 0 this gives v0.y = (0 + 0.5*4)/2 = 1, an arc that lands level.
            _v0.y = (yDiff - .5f * Gravity * totalTime * totalTime) / totalTime;
        }

        public void StartFrom(Vector3 start, Vector3 velocity)
        {
            _start = start;
            _v0 = velocity;
        }
    }
}
