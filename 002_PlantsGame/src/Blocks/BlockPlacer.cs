using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Blocks
{
    /// <summary>
    /// Pooled helper of a held block: while the pointer is over a placement surface it finds where
    /// and how the block would be placed, shows the block there as a preview, and says whether the
    /// spot is free. Block.OnPut then places the block at PlacePosition and PlaceRotation.
    /// </summary>
    public class BlockPlacer : MonoBehaviour
    {
        /// <summary>
        /// Surfaces whose normal is within about 45 degrees of world up count as horizontal.
        /// </summary>
        private const float HorizontalSurfaceMinNormalY = 0.7f;

        /// <summary>
        /// The occupancy test uses a box slightly smaller than the block, so a block may touch the
        /// surface and its neighbours.
        /// </summary>
        private const float OccupancyTestScale = 0.98f;

        private Block _block;
        private GameConfig _gameConfig;
        private int _connectorIndex;
        private float _angle;
        private float _initialAngle;
        private Vector3 _normal = Vector3.up;

        public bool Visible { get; set; }
        public Vector3 PointerPosition { get; set; }
        public Vector3 PointerNormal { get; set; }
        public IBlockPlaceSurface PlacementSurface { get; set; }

        /// <summary>
        /// Total rotation the player applied since the block was grabbed, in degrees.
        /// </summary>
        public float AccumulatedAngle { get; private set; }

        public bool PlacementValid { get; private set; }

        /// <summary>
        /// True when the block attaches to the surface by a connector; otherwise it is dropped.
        /// </summary>
        public bool ShouldConnectToReferenceBlock { get; private set; }

        public Vector3 PlacePosition { get; private set; }
        public Quaternion PlaceRotation { get; private set; }

        public void Initialize(Block block)
        {
            _block = block;
            _gameConfig = Configs.Game;
            _connectorIndex = 0;
            _angle = 0f;
            AccumulatedAngle = 0f;
            Visible = false;
            PlacementSurface = null;
            PlacementValid = false;
            ShouldConnectToReferenceBlock = false;
            _initialAngle = block.Template.InitialRotation switch
            {
                BlockTemplate.RotationType.RandomAnyAngle => Random.Range(0f, 360f),
                BlockTemplate.RotationType.Random45DegreeAngle => 45f * Random.Range(0, 8),
                BlockTemplate.RotationType.Random90DegreeAngle => 90f * Random.Range(0, 4),
                _ => 0f
            };
        }

        /// <summary>
        /// Turns the block around the surface normal by the amount in degrees.
        /// </summary>
        public void Rotate(float amount)
        {
            _angle += amount;
            AccumulatedAngle += amount;
            if (Visible)
            {
                UpdateBlockPosition();
            }
        }

        /// <summary>
        /// Switches to the template's next enabled connector; the index wraps in the template.
        /// </summary>
        public void UseNextConnector()
        {
            _connectorIndex++;
            if (Visible)
            {
                UpdateBlockPosition();
            }
        }

        /// <summary>
        /// Snaps the pointer hit to the surface's grid, puts the block's connector on it facing into
        /// the surface (or rests an unconnected block on it upright), moves the block out of other
        /// blocks if the config allows, and shows the result.
        /// </summary>
        public void UpdateBlockPosition()
        {
            var template = _block.Template;
            _normal = PointerNormal.normalized;
            bool horizontal = _normal.y >= HorizontalSurfaceMinNormalY;
            var (connectorPosition, connectorDirection) = horizontal
                ? template.GetHorizontalConnector(_connectorIndex)
                : template.GetVerticalConnector(_connectorIndex);

            ShouldConnectToReferenceBlock = PlacementSurface.ForceConnectorBehaviour ||
                                            PlacementSurface.CanReceiveConnector &&
                                            (horizontal ? template.ConnectToHorizontalSurface : template.ConnectToVerticalSurface);

            float angle = _angle + (horizontal ? _initialAngle : 0f);
            var point = SnapToSurfaceGrid(PointerPosition);

            Quaternion rotation;
            Vector3 position;
            if (ShouldConnectToReferenceBlock || horizontal)
            {
                rotation = Quaternion.AngleAxis(angle, _normal) * Quaternion.FromToRotation(connectorDirection, -_normal);
                position = point - rotation * connectorPosition;
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, Vector3.up);
                position = RestOnPlane(point, rotation);
            }

            if (!ShouldConnectToReferenceBlock)
            {
                position += _normal * _gameConfig.BlockPreviewDropWobbleMin;
            }

            bool occupied = IsOccupied(position, rotation);
            if (occupied && _gameConfig.BlockObstacleAvoidMaxSteps > 0)
            {
                var direction = _gameConfig.BlockObstacleAvoidDirection == GameConfig.BlockOffsetDirection.Up
                    ? Vector3.up
                    : (Main.MainCamera.transform.position - position).normalized;
                float step = _gameConfig.BlockObstacleAvoidMinStepSize;
                for (var i = 0; occupied && i < _gameConfig.BlockObstacleAvoidMaxSteps; i++)
                {
                    position += direction * step;
                    step += _gameConfig.BlockObstacleAvoidStepSizeIncrease;
                    occupied = IsOccupied(position, rotation);
                }

                // Moved off the surface, the block can only be dropped.
                ShouldConnectToReferenceBlock = false;
            }

            var container = PlacementSurface?.LevelContainer;
            PlacementValid = !occupied && position.y >= _gameConfig.BlockPlaceMinY &&
                             (container == null || container.PlayerBlocks.Count < _gameConfig.MaxBlocksLimit);
            PlacePosition = position;
            PlaceRotation = rotation;

            // A block that will be dropped bobs above its spot.
            float wobble = ShouldConnectToReferenceBlock
                ? 0f
                : _gameConfig.BlockPreviewDropWobbleAmount * (0.5f + 0.5f * Mathf.Sin(Time.time * 2f * Mathf.PI));
            _block.transform.position = position + _normal * wobble;
            _block.transform.rotation = rotation;
            _block.SetPreviewValid(PlacementValid);
        }

        /// <summary>
        /// Rounds the point to the surface's grid in the surface's own frame (without its scale),
        /// then puts it back on the plane of the hit. Blocks larger than the size threshold use the
        /// large increment.
        /// </summary>
        private Vector3 SnapToSurfaceGrid(Vector3 point)
        {
            var size = _block.BoundingBox.size;
            float increment = Mathf.Max(size.x, Mathf.Max(size.y, size.z)) >= _gameConfig.BlockSnapIncrementSizeThreshold
                ? _gameConfig.BlockSnapIncrementLarge
                : _gameConfig.BlockSnapIncrement;
            if (!(PlacementSurface is Component surface) || increment <= 0f)
            {
                return point;
            }

            var surfaceTransform = surface.transform;
            var local = Quaternion.Inverse(surfaceTransform.rotation) * (point - surfaceTransform.position);
            local = new Vector3(
                Mathf.Round(local.x / increment) * increment,
                Mathf.Round(local.y / increment) * increment,
                Mathf.Round(local.z / increment) * increment);
            var snapped = surfaceTransform.position + surfaceTransform.rotation * local;
            return snapped - _normal * Vector3.Dot(snapped - point, _normal);
        }

        /// <summary>
        /// Position that puts the block's box over the point with its lowest side along the normal
        /// on the surface.
        /// </summary>
        private Vector3 RestOnPlane(Vector3 point, Quaternion rotation)
        {
            var box = _block.BoundingBox;
            var halfSize = box.size * 0.5f;
            float extent = Mathf.Abs(Vector3.Dot(rotation * Vector3.right, _normal)) * halfSize.x +
                           Mathf.Abs(Vector3.Dot(rotation * Vector3.up, _normal)) * halfSize.y +
                           Mathf.Abs(Vector3.Dot(rotation * Vector3.forward, _normal)) * halfSize.z;
            return point - rotation * box.center + _normal * extent;
        }

        private bool IsOccupied(Vector3 position, Quaternion rotation)
        {
            var box = _block.BoundingBox;
            return Physics.CheckBox(position + rotation * box.center, box.size * (0.5f * OccupancyTestScale), rotation,
                LayerMasks.AllBlocks);
        }
    }
}
