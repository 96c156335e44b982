/*
 * Slides a block endlessly along a path of nodes at MoveSpeed. The head block is stretched into a
 * box up to LongSize long behind its moving front, and pooled trail elements cover the rest of
 * that length along earlier segments, with filler pieces at the corners. All enabled instances
 * share a static list. Once per frame, the first instance to update sets the loop sound's volume
 * from the block closest to the camera across every instance.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using Peltelix.Multiplayer;
using UnityEngine;
using System;



public class SnakingBlock : iTweenPath
{

    static readonly List<SnakingBlock> _snakingBlocks = new List<SnakingBlock>();

    public float MoveSpeed = 10f;
    public List<SnakingBlockElement> TrailBlocks = new List<SnakingBlockElement>();

    public iTweenPath Path;
    public Transform HeadBlock;
    public bool CausesOOB;

    private List<Vector3> _nodes = new List<Vector3>();
    private BlockData _headBlock;

    public float ShortSize = 2;
    public float LongSize = 10f;
    public float SoundMinDist = 10f;
    public float SoundMaxDist = 25f;


    [SoundGroup]
    public string LoopSound;

    private void OnEnable()
    {
        _snakingBlocks.Add(this);
    }

    private void OnDisable()
    {
        _snakingBlocks.Remove(this);
    }

    private void Start()
    {
        Path.InitPath();
        _nodes = Path.GetNodes();

        _headBlock = new BlockData(HeadBlock);
        _headBlock.Block.position = _nodes[0];
        _headBlock.PreviousNodePos = _nodes[0];
        _headBlock.TargetPos = _nodes[1];
        _headBlock.TargetNodeIdx = 1;
        Vector3 dir = (_nodes[1] - _nodes[0]);
        dir.Normalize();
        _headBlock.Pos = _nodes[0];
        // The head starts at full LongSize behind Pos. With LongSize 10, ShortSize 2 and dir
        // (1,0,0), the centre sits 4 behind node 0 and the scale is (10,2,2), so the box spans
        // from 9 behind to 1 ahead of node 0. Start reads _nodes[1], so the path needs at least
        // two nodes.
        _headBlock.Block.position = _headBlock.Pos - dir * (LongSize - ShortSize) * 0.5f;
        Vector3 size = new Vector3(ShortSize, ShortSize, ShortSize);
        Vector3 moveDelta = dir * LongSize;
        moveDelta.x = Mathf.Abs(moveDelta.x);
        moveDelta.y = Mathf.Abs(moveDelta.y);
        moveDelta.z = Mathf.Abs(moveDelta.z);
        _headBlock.Block.localScale = Vector3.Max(size, moveDelta);

        if (CausesOOB)
        {
            // Out-of-bounds snakers become triggers on the OutOfBounds layer instead of solid
            // blocks, and the trail elements get the same treatment below.
            HeadBlock.GetComponent<Collider>().isTrigger = true;
            HeadBlock.gameObject.layer = LayerMask.NameToLayer("OutOfBounds");
        }



        // Deactivate full size element blocks
        for (int i = 0; i < TrailBlocks.Count; i++)
        {
            var element = TrailBlocks[i];
            element.gameObject.SetActive(false);
            element.GetComponent<Collider>().isTrigger = CausesOOB;
            if (CausesOOB)
            {
                element.gameObject.layer = LayerMask.NameToLayer("OutOfBounds");
            }
        }
    }

    private float GetSquareBlockDistFromPoint(Transform block, Vector3 pt)
    {
        const float shortSizeEpsilon = 1.5f;
        const float longSizeEpsilon = 1.1f;
        float minScale = ShortSize * shortSizeEpsilon;
        float scale = Mathf.Max(new float[]
        {
            block.localScale.x,
            block.localScale.y,
            block.localScale.z
        });
        // A block longer than 1.5 times ShortSize is measured as a line along its long axis. With
        // ShortSize 2 and scale (10,2,2), halfSize (5,1,1) has y and z zeroed below 1.1, giving a
        // segment 5 either side of the centre. Smaller blocks use their centre point, and the
        // result is always a squared distance.
        if (scale > minScale)
        {
            Vector3 center = block.position;
            Vector3 halfSize = block.localScale * 0.5f;
            if (halfSize.x < longSizeEpsilon)
                halfSize.x = 0;
            if (halfSize.y < longSizeEpsilon)
                halfSize.y = 0;
            if (halfSize.z < longSizeEpsilon)
                halfSize.z = 0;
            Vector3 lineA = center - halfSize;
            Vector3 lineB = center + halfSize;
            return LineHelper.SquareDistanceBetweenPointAndLineSegment(ref pt, ref lineA, ref lineB);
        }

        return pt.SquareDistance(block.position);
    }

    private static int _lastFrameUpdate = -1;

    private void Update()
    {
        MoveBlock(_headBlock, MoveSpeed * TimeHelper.GameTime.DeltaTime);

        // The static frame marker lets only the first instance that updates each frame run the
        // volume pass for all of them.
        if (Time.frameCount > _lastFrameUpdate)
        {
            _lastFrameUpdate = Time.frameCount;
            GameScene.AudioChannel channel =
                GameScene.Instance.GetAudioChannel(LoopSound);
            if (channel != null)
            {
                // Lower volume for far-away snakers
                float maxVolume = channel.StartVolume;
                // The channel's start volume is captured once in a static and reused on every
                // later frame and by every instance.
                if (!_hasCachedMaxVolume)
                {
                    _hasCachedMaxVolume = true;
                    _cachedMaxVolume = maxVolume;
                }
                else
                {
                    maxVolume = _cachedMaxVolume;
                }

                Vector3 cameraPos = Camera.main.transform.position;
                float closestDist = float.MaxValue;
                for (int i = 0; i < _snakingBlocks.Count; i++)
                {
                    SnakingBlock snakingBlock = _snakingBlocks[i];
                    closestDist = Mathf.Min(closestDist, GetSquareBlockDistFromPoint(snakingBlock._headBlock.Block, cameraPos));
                    for (int idx = 0; idx < snakingBlock.TrailBlocks.Count; idx++)
                    {
                        SnakingBlockElement trailBlock = snakingBlock.TrailBlocks[idx];
                        if (!trailBlock.gameObject.activeSelf)
                            continue;

                        closestDist = Mathf.Min(closestDist, GetSquareBlockDistFromPoint(trailBlock.transform, cameraPos));
                    }
                }

                float dist = Mathf.Sqrt(closestDist);
                // The reversed arguments give 1 at SoundMinDist or closer and 0 at SoundMaxDist or
                // beyond.
                float unitDist = Mathf.InverseLerp(SoundMaxDist, SoundMinDist, dist);
                // Inverse log
                float volume = Mathf.InverseLerp(0f, 9f, Mathf.Pow(10f, unitDist) - 1f);
                float finalVolume = volume * maxVolume;
                
                MasterAudio.SetGroupVolume(LoopSound, finalVolume);
            }
        }
    }

    private void MoveBlock(BlockData block, float moveDist)
    {
        // Consumes moveDist in legs. Each pass moves Pos toward TargetPos by at most the remaining
        // distance, and any distance left over means the target node was reached, so the next pass
        // continues along the following segment.
        while (moveDist > Mathf.Epsilon)
        {
            DebugExtension.DebugCircle(block.TargetPos, Color.yellow,  0.3f);
            Vector3 startNode = block.Pos;
            Vector3 dir = block.TargetPos - startNode;
            Vector3 endNode = block.TargetPos;
            dir = endNode - startNode;
            float dist = dir.magnitude;

            dist = Mathf.Min(dist, moveDist);
            dir.Normalize();

            moveDist -= dist;

            startNode = Vector3.MoveTowards(startNode, endNode, dist);
            block.Pos = startNode;
            float sizeOffset = Vector3.Distance(startNode, block.PreviousNodePos);
            // Head length is the distance since the last corner plus ShortSize, capped at
            // LongSize. Three units past a corner, with sizes 2 and 10, this gives 5, and the
            // centre set below sits 1.5 behind Pos, so the box runs from 1 behind the corner to 1
            // ahead of Pos.
            float sizeAlongDir = Mathf.Min(LongSize, sizeOffset + ShortSize);

            Vector3 moveDelta = dir * sizeAlongDir;
            Vector3 size = new Vector3(ShortSize, ShortSize, ShortSize);
            moveDelta.x = Mathf.Abs(moveDelta.x);
            moveDelta.y = Mathf.Abs(moveDelta.y);
            moveDelta.z = Mathf.Abs(moveDelta.z);
            size = Vector3.Max(size, moveDelta);
            block.Block.localScale = size;

            float longSizeMoveAlong = sizeAlongDir - ShortSize;
            block.Block.position = startNode - dir * longSizeMoveAlong * 0.5f;


            if (moveDist > Mathf.Epsilon)
            {
                block.TargetNodeIdx++;
                if (block.TargetNodeIdx >= _nodes.Count)
                {
                    block.TargetNodeIdx = 0;
                }

                block.PreviousNodePos = block.TargetPos;
                block.TargetPos = _nodes[block.TargetNodeIdx];

                // An open path never travels back to node 0: the head jumps to node 0 and heads
                // for node 1.
                if (!Path.CloseLoop && block.TargetNodeIdx == 0)
                {
                    block.TargetNodeIdx++;

                    // Skip forward to the next position
                    block.PreviousNodePos = _nodes[0];
                    block.Pos = _nodes[0];
                    block.TargetPos = _nodes[block.TargetNodeIdx];
                }
            }
        }


        // We moved along the path, activate all trail blocks to create the trail
        Vector3 headSize = block.Block.localScale;
        // The trail length left over is LongSize minus the head's longest side; with LongSize 10
        // and a head of length 5, 5 units of trail are laid along earlier segments.
        float elementTallestSize = LongSize - Mathf.Max(new float[] {headSize.x, headSize.y, headSize.z});
        int elementIdx = 0;
        // Walks segments backwards from the one just finished, one element per segment, until the
        // length is used up, node 0 is reached or the elements run out, so the trail never wraps
        // back past node 0.
        for (int pathNodeIdx = block.TargetNodeIdx - 1; elementTallestSize > 0 && pathNodeIdx > 0 && elementIdx < TrailBlocks.Count; pathNodeIdx--, elementIdx++)
        {
            Vector3 startNode = _nodes[pathNodeIdx];
            Vector3 endNode = _nodes[pathNodeIdx - 1];
            Vector3 diff = startNode - endNode;
            Vector3 dir = diff.normalized;
            startNode -= dir * ShortSize * 0.5f;
            endNode -= dir * ShortSize * 0.5f;
            // Each element takes either the whole segment or whatever length is left: a segment of
            // 8 with 5 left gives an element of 5 and ends the walk.
            float targetSize = Mathf.Min(diff.magnitude, elementTallestSize);
            elementTallestSize -= targetSize;

            Vector3 size = new Vector3(ShortSize, ShortSize, ShortSize);
            Vector3 deltaMove = dir * targetSize;
            deltaMove.x = Mathf.Abs(deltaMove.x);
            deltaMove.y = Mathf.Abs(deltaMove.y);
            deltaMove.z = Mathf.Abs(deltaMove.z);

            if (deltaMove.x != 0)
                size.x = Mathf.Abs(deltaMove.x);
            if (deltaMove.y != 0)
                size.y = Mathf.Abs(deltaMove.y);
            if (deltaMove.z != 0)
                size.z = Mathf.Abs(deltaMove.z);

            SnakingBlockElement element = TrailBlocks[elementIdx];
            element.transform.localScale = size;
            element.transform.position = startNode - dir * targetSize * 0.5f;
            element.gameObject.SetActive(true);

            int nextPathNodeIdx = pathNodeIdx + 1;
            if (nextPathNodeIdx >= _nodes.Count)
                nextPathNodeIdx = 0;
            // This is the direction from the following node back to this node. It and its cross
            // product with dir place three filler pieces 0.503 of ShortSize from the shifted
            // corner point, each turned back toward it with dir as up. FillerPieces needs at least
            // three entries.
            Vector3 approximateDirToNextCorner = (_nodes[pathNodeIdx] - _nodes[nextPathNodeIdx]).normalized;


            Vector3 filler1Pos = startNode + approximateDirToNextCorner * ShortSize * (0.5f + 0.003f);
            Vector3 sideControlVector = Vector3.Cross(approximateDirToNextCorner, dir);
            element.FillerPieces[0].SetActive(true);
            element.FillerPieces[0].transform.position = filler1Pos;
            element.FillerPieces[0].transform.LookAt(filler1Pos - approximateDirToNextCorner, dir);
            Vector3 filler2Pos = startNode + sideControlVector * ShortSize * (0.5f + 0.003f);
            element.FillerPieces[1].SetActive(true);
            element.FillerPieces[1].transform.position = filler2Pos;
            element.FillerPieces[1].transform.LookAt(filler2Pos - sideControlVector, dir);
            Vector3 filler3Pos = startNode - sideControlVector * ShortSize * (0.5f + 0.003f);
            element.FillerPieces[2].SetActive(true);
            element.FillerPieces[2].transform.position = filler3Pos;
            element.FillerPieces[2].transform.LookAt(filler3Pos + sideControlVector, dir);
        }

        // Deactivate any trail elements that were not used
        for (int i = elementIdx; i < TrailBlocks.Count; i++)
        {
            TrailBlocks[i].gameObject.SetActive(false);
            for (int ti = 0; ti < TrailBlocks[i].FillerPieces.Count; ti++)
            {
                TrailBlocks[i].FillerPieces[ti].SetActive(false);
            }
        }
    }

    private static bool _hasCachedMaxVolume = false;
    private static float _cachedMaxVolume = 0;

    /// <summary>
    /// Holds one block's movement state: its front position, the node the current leg started from,
    /// and the target node with its index.
    /// </summary>
    private class BlockData
    {
        public Transform Block;
        public Vector3 Pos;
        public Vector3 PreviousNodePos;
        public Vector3 TargetPos;
        public int TargetNodeIdx;

        public BlockData(Transform block)
        {
            Block = block;
        }
    }
}
