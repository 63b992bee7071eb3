/*
 * Animates a Transform's world position, local scale and world rotation along Bezier curves by
 * giving BezierAction ten parallel control-point rows, one per component. Rows 0 to 2 hold
 * position x, y and z, rows 3 to 5 hold scale, and rows 6 to 9 hold quaternion x, y, z and w. A
 * row's length sets the curve order: two points give a straight blend, while three or four bend
 * the path through intermediate poses. Update receives one value per row and writes them back,
 * renormalizing the rotation. Some constructors also refresh the first column from the live
 * transform in PrepareForFirstUpdate.
 */
using UnityEngine;

namespace Renratix.Ui
{
    public class TransformAction : BezierAction
    {
        /// <summary>
        /// This is the transform that gets written. It can differ from the transforms whose poses
        /// define the curve.
        /// </summary>
        private Transform transform;
        /// <summary>
        /// When true, PrepareForFirstUpdate overwrites column 0 of every row with the transform's
        /// current pose.
        /// </summary>
        private bool updateInitialValuesOnFirstUpdate;

        /// <summary>
        /// Raw rows must follow the ten-row layout, because PrepareForFirstUpdate and Update index
        /// rows 0 to 9 directly.
        /// </summary>
        public TransformAction(Transform transformToChange, float duration, float[][] controlPoints, bool updateFirstPoint) : base(duration, controlPoints)
        {
            transform = transformToChange;
            updateInitialValuesOnFirstUpdate = updateFirstPoint;
        }

        /// <summary>
        /// This is a straight move from the current pose to the given one. The start read here is
        /// replaced in PrepareForFirstUpdate, so the action begins from wherever the object is when
        /// it actually runs.
        /// </summary>
        public TransformAction(Transform transformToChange, float duration, Vector3 position, Vector3 scale,
            Quaternion rotation)
            : base(duration, new float[][] {
                 new float[]{transformToChange.position.x, position.x},
                new float[]{transformToChange.position.y, position.y},
                new float[]{transformToChange.position.z, position.z},

                new float[]{transformToChange.localScale.x, scale.x},
                new float[]{transformToChange.localScale.y, scale.y},
                new float[]{transformToChange.localScale.z, scale.z},

                new float[]{transformToChange.rotation.x, rotation.x},
                new float[]{transformToChange.rotation.y, rotation.y},
                new float[]{transformToChange.rotation.z, rotation.z},
                new float[]{transformToChange.rotation.w, rotation.w},
            })
        {
            transform = transformToChange;
            updateInitialValuesOnFirstUpdate = true;
        }

        /// <summary>
        /// The end pose is copied from "to" as floats now, so later moves of "to" are not followed.
        /// The start is refreshed as above.
        /// </summary>
        public TransformAction(Transform transformToChange, float duration, Transform to)
            : base(duration, new float[][] {
                 new float[]{transformToChange.position.x, to.position.x},
                new float[]{transformToChange.position.y, to.position.y},
                new float[]{transformToChange.position.z, to.position.z},

                new float[]{transformToChange.localScale.x, to.localScale.x},
                new float[]{transformToChange.localScale.y, to.localScale.y},
                new float[]{transformToChange.localScale.z, to.localScale.z},

                new float[]{transformToChange.rotation.x, to.rotation.x},
                new float[]{transformToChange.rotation.y, to.rotation.y},
                new float[]{transformToChange.rotation.z, to.rotation.z},
                new float[]{transformToChange.rotation.w, to.rotation.w},
            })
        {
            transform = transformToChange;
            updateInitialValuesOnFirstUpdate = true;
        }

        /// <summary>
        /// Blends between two fixed poses without refreshing the start, so the animated transform
        /// takes t1's pose when the action begins, even if it sits elsewhere.
        /// </summary>
        public TransformAction(Transform transformToChange, float duration, Transform t1, Transform t2)
            : base(duration, new float[][] {
                 new float[]{t1.position.x, t2.position.x},
                new float[]{t1.position.y, t2.position.y},
                new float[]{t1.position.z, t2.position.z},

                new float[]{t1.localScale.x, t2.localScale.x},
                new float[]{t1.localScale.y, t2.localScale.y},
                new float[]{t1.localScale.z, t2.localScale.z},

                new float[]{t1.rotation.x, t2.rotation.x},
                new float[]{t1.rotation.y, t2.rotation.y},
                new float[]{t1.rotation.z, t2.rotation.z},
                new float[]{t1.rotation.w, t2.rotation.w},
            })
        {
            transform = transformToChange;
        }

        /// <summary>
        /// Quadratic curve where c1 pulls the path without being reached. Example: position x going
        /// 0, 10, 0 evaluates at the halfway point to 0.25·0 + 0.5·10 + 0.25·0 = 5.
        /// </summary>
        public TransformAction(Transform transformToChange, float duration, Transform t1, Transform c1, Transform t2)
            : base(duration, new float[][] {
                 new float[]{t1.position.x, c1.position.x, t2.position.x},
                new float[]{t1.position.y, c1.position.y, t2.position.y},
                new float[]{t1.position.z, c1.position.z, t2.position.z},

                new float[]{t1.localScale.x, c1.localScale.x, t2.localScale.x},
                new float[]{t1.localScale.y, c1.localScale.y, t2.localScale.y},
                new float[]{t1.localScale.z, c1.localScale.z, t2.localScale.z},

                new float[]{t1.rotation.x, c1.rotation.x, t2.rotation.x},
                new float[]{t1.rotation.y, c1.rotation.y, t2.rotation.y},
                new float[]{t1.rotation.z, c1.rotation.z, t2.rotation.z},
                new float[]{t1.rotation.w, c1.rotation.w, t2.rotation.w},
            })
        {
            transform = transformToChange;
        }

        /// <summary>
        /// Cubic curve with two control poses. The path leaves t1 toward c1 and arrives at t2 from
        /// the direction of c2.
        /// </summary>
        public TransformAction(Transform transformToChange, float duration, Transform t1, Transform c1, Transform c2, Transform t2)
            : base(duration, new float[][] {
                 new float[]{t1.position.x, c1.position.x, c2.position.x, t2.position.x},
                new float[]{t1.position.y, c1.position.y, c2.position.y, t2.position.y},
                new float[]{t1.position.z, c1.position.z, c2.position.z, t2.position.z},

                new float[]{t1.localScale.x, c1.localScale.x, c2.localScale.x, t2.localScale.x},
                new float[]{t1.localScale.y, c1.localScale.y, c2.localScale.y, t2.localScale.y},
                new float[]{t1.localScale.z, c1.localScale.z, c2.localScale.z, t2.localScale.z},

                new float[]{t1.rotation.x, c1.rotation.x, c2.rotation.x, t2.rotation.x},
                new float[]{t1.rotation.y, c1.rotation.y, c2.rotation.y, t2.rotation.y},
                new float[]{t1.rotation.z, c1.rotation.z, c2.rotation.z, t2.rotation.z},
                new float[]{t1.rotation.w, c1.rotation.w, c2.rotation.w, t2.rotation.w},
            })
        {
            transform = transformToChange;
        }

        protected override void PrepareForFirstUpdate()
        {
            // Only column 0 is replaced, so middle and end points keep the values captured at
            // construction.
            if (updateInitialValuesOnFirstUpdate)
            {
                ControlPoints[0][0] = transform.position.x;
                ControlPoints[1][0] = transform.position.y;
                ControlPoints[2][0] = transform.position.z;

                ControlPoints[3][0] = transform.localScale.x;
                ControlPoints[4][0] = transform.localScale.y;
                ControlPoints[5][0] = transform.localScale.z;

                ControlPoints[6][0] = transform.rotation.x;
                ControlPoints[7][0] = transform.rotation.y;
                ControlPoints[8][0] = transform.rotation.z;
                ControlPoints[9][0] = transform.rotation.w;
            }
        }

        protected override void Update(float[] values)
        {
            Vector3 newPosition = new Vector3(values[0], values[1], values[2]);
            Vector3 newScale = new Vector3(values[3], values[4], values[5]);

            // The four quaternion components are blended independently like plain numbers, which
            // leaves the result shorter than unit length between the ends.
            float x = values[6];
            float y = values[7];
            float z = values[8];
            float w = values[9];

            // Example: halfway between identity (0,0,0,1) and a 180° turn about y (0,1,0,0) gives
            // (0,0.5,0,0.5), whose length is about 0.707. Scaling by 1/0.707 yields
            // (0,0.707,0,0.707), a clean 90° turn.
            float length = 1 / Mathf.Sqrt(x * x + y * y + z * z + w * w);

            Quaternion newRotation = new Quaternion(x * length, y*length, z * length, w * length);

            // Position and rotation are written in world space and scale in local space, matching
            // how the rows were read.
            transform.position = newPosition;
            transform.localScale = newScale;
            transform.rotation = newRotation;
        }
    }

    public static class TransformActionExtensions
    {
        /// <summary>
        /// Shorthand for the single-target constructor, so the start pose is refreshed when the
        /// action first updates.
        /// </summary>
        public static TransformAction AnimateTo(this Transform transform, float duration, Transform target)
        {
            return new TransformAction(transform, duration, target);
        }
    }
}
