/*
 * Keeps a static registry of enabled ShaderBubble components and publishes their spheres to
 * shaders as global values. A sphere's centre comes from the transform position and its radius
 * from localScale.x. A plain bubble writes one global position and turns on a single-bubble
 * keyword. Multi-bubbles fill two packed arrays of at most ten spheres each, one additive and one
 * subtractive, which are re-uploaded with their lengths whenever a slot changes. OnEnable
 * registers, Update refreshes and OnDisable unregisters, and the last one out resets every global.
 * IsPointInsideBubble and AreBoundsInsideBubble answer the same question on the CPU. A static
 * cache hands out keyword-enabled material copies.
 */
using Peltelix.Core;

[UnityEngine.ExecuteInEditMode]
public class ShaderBubble : UnityEngine.MonoBehaviour {
    private const string _SHADER_BUBBLEPOS = "_ShaderBubblePos";
    private const string _SHADER_BUBBLETEX = "_ShaderBubbleNoiseTex";
    private const string _SHADER_BUBBLE_KEYWORD = "HAS_SHADER_BUBBLE";
    private const string _SHADER_MULTIBUBBLE_KEYWORD = "HAS_MULTI_SHADER_BUBBLES";
    private const string _SHADER_OVERRIDE_KEYWORD = "OVERRIDE_SHADER_BUBBLE";
    private const string _SHADER_MULTIBUBBLEPOINTS = "_ShaderBubblePoints";
    private const string _SHADER_MULTIBUBBLEPOINTS_LENGTH = "_ShaderBubblePoints_Length";
    private const string _SHADER_SUBMULTIBUBBLEPOINTS = "_SubtractiveShaderBubblePoints";
    private const string _SHADER_SUBMULTIBUBBLEPOINTS_LENGTH = "_SubtractiveShaderBubblePoints_Length";

    public UnityEngine.Texture SphereNoiseTex;
    
    public bool IsMultiBubble = false;
    public bool IsSubtractiveBubble = false;
    /// <summary>
    /// Counts every enabled bubble, multi or not.
    /// </summary>
    public static int NumBubbles { get { return _bubbles.Count; } }

    static private System.Collections.Generic.List<ShaderBubble> _bubbles = new System.Collections.Generic.List<ShaderBubble>();

    /// <summary>
    /// This bubble's slot in its packed array. It is trusted only while the matching lookup slot
    /// still holds this bubble.
    /// </summary>
    private int _multiBubbleIndex {
        get; set;
    }
    /// <summary>
    /// Only the first _numMultiBubblesRegistered entries are live. The parallel arrays hold the
    /// sphere (xyz centre, w radius) and its owning bubble at the same index.
    /// </summary>
    private static int _numMultiBubblesRegistered = 0;
    private const int MAX_NUM_MULTIBUBBLES = 10;
    private static UnityEngine.Vector4[] _registeredMultiBubbles = new UnityEngine.Vector4[MAX_NUM_MULTIBUBBLES];
    private static ShaderBubble[] _MultiBubbleLookup = new ShaderBubble[MAX_NUM_MULTIBUBBLES];
    /// <summary>
    /// Filler written into slots that are reset or vacated.
    /// </summary>
    private static UnityEngine.Vector4 NO_MULTIBUBBLE = new UnityEngine.Vector4(-99999, -99999, 0, 1);
    
    private static int _numSubMultiBubblesRegistered = 0;
    private static UnityEngine.Vector4[] _registeredSubMultiBubbles = new UnityEngine.Vector4[MAX_NUM_MULTIBUBBLES];
    private static ShaderBubble[] _SubMultiBubbleLookup = new ShaderBubble[MAX_NUM_MULTIBUBBLES];

    private static System.Collections.Generic.Dictionary<UnityEngine.Material, UnityEngine.Material> _materialReplacements = new System.Collections.Generic.Dictionary<UnityEngine.Material, UnityEngine.Material>();

    /// <summary>
    /// When set, UpdateMultiBubble stores the radius with a negative sign.
    /// </summary>
    public bool IsBright { get; set; }
    static public System.Action OnNumBubblesChanged;

    /// <summary>
    /// Reflects only the bubble most recently enabled or updated, not all bubbles together.
    /// </summary>
    public static bool HasMultiBubbles = false;

    public void OnEnable() {
        // Every bubble writes this one global, so with several enabled the last writer wins.
        UnityEngine.Shader.SetGlobalVector(_SHADER_BUBBLEPOS, 
                new UnityEngine.Vector4(transform.position.x, transform.position.y, transform.position.z, transform.localScale.x));
        UnityEngine.Shader.SetGlobalTexture(_SHADER_BUBBLETEX, SphereNoiseTex);

        if(IsMultiBubble) {
            RegisterMultiBubble();
        }

        _bubbles.Add(this);

        if(UnityEngine.Application.isPlaying && OnNumBubblesChanged != null) {
            OnNumBubblesChanged();
        }

        if(UnityEngine.Application.isPlaying) {    // this is broken in editor.
            // The two conditions mirror each other, so exactly one of the two keywords ends up
            // enabled.
            UnityEngine.Shader.EnableKeyword(IsMultiBubble ? _SHADER_MULTIBUBBLE_KEYWORD : _SHADER_BUBBLE_KEYWORD);
            UnityEngine.Shader.DisableKeyword(!IsMultiBubble ? _SHADER_MULTIBUBBLE_KEYWORD : _SHADER_BUBBLE_KEYWORD);
        }
        HasMultiBubbles = IsMultiBubble;
    }

    void Update() {
        UnityEngine.Shader.SetGlobalVector(_SHADER_BUBBLEPOS, 
            new UnityEngine.Vector4(transform.position.x, transform.position.y, transform.position.z, transform.localScale.x));
        HasMultiBubbles = IsMultiBubble;
        if(IsMultiBubble) {
            UpdateMultiBubble();
        }
    }

    private void OnDisable() {
        // Moves the single-bubble position far away and sets a large negative w.
        UnityEngine.Shader.SetGlobalVector(_SHADER_BUBBLEPOS, new UnityEngine.Vector4(-9999, -9999, -9999, -999999));
        _bubbles.Remove(this);

        if(UnityEngine.Application.isPlaying && OnNumBubblesChanged != null) {
            OnNumBubblesChanged();
        }

        // A plain bubble resets the globals when no bubble of any kind remains. A multi-bubble
        // does so when no additive multi-bubble remains, even if subtractive ones or plain bubbles
        // are still enabled.
        int count = NumBubbles;
        if(IsMultiBubble) {
            UnregisterMultiBubble();

            count = _numMultiBubblesRegistered;
        }

        if(count == 0) {
            ResetMultiBubbles();
            UnityEngine.Shader.DisableKeyword(_SHADER_BUBBLE_KEYWORD);
            UnityEngine.Shader.DisableKeyword(_SHADER_MULTIBUBBLE_KEYWORD);
        }
    }

    private void OnDestroy() {
        // Destroying any one bubble empties the whole shared cache.
        _materialReplacements.Clear();
    }

    private void OnDrawGizmos() {
        UnityEngine.Gizmos.color = new UnityEngine.Color(1, 0, 1, 0.5f);
        UnityEngine.Gizmos.DrawSphere(transform.position, transform.localScale.x);
    }

    /// <summary>
    /// Returns one copy per source material, created on first request with the override keyword
    /// enabled. Later calls with the same material return that same copy. A null material throws,
    /// because Dictionary rejects null keys.
    /// </summary>
    static public UnityEngine.Material GetOverrideBubbleMaterialReplacement(UnityEngine.Material material) {
        UnityEngine.Material result = null;
        if(!_materialReplacements.TryGetValue(material, out result)) {
            result = new UnityEngine.Material(material);    // Should this be .sharedMaterial, or a material instance?

            result.EnableKeyword(_SHADER_OVERRIDE_KEYWORD);
            _materialReplacements.Add(material, result);
        }

        return result;
    }

    static public bool IsPointInsideBubble(UnityEngine.Vector3 pos, float bubbleEnlargeDist = 0) {
        if(_bubbles.Count == 0) {
            return false;
        }

        // The margin is added to the squared radius, not to the radius itself. For example, radius
        // 5 and margin 1 give a threshold of 26, not 36; a point at (3,4,0) from the centre has
        // squared distance 25 and counts as inside.
        float bubbleEnlargeDistSqr = bubbleEnlargeDist * bubbleEnlargeDist;
        // If only subtractive spheres are registered, the additive loop never runs and the result
        // is false.
        if(_numMultiBubblesRegistered > 0 || _numSubMultiBubblesRegistered > 0) {
            // Check the multibubbles first.
            bool isInside = false;
            for(int i = 0; i < _numMultiBubblesRegistered; i++) {
                isInside = pos.SquareDistance(_registeredMultiBubbles[i]) <= MathHelper.Square(_registeredMultiBubbles[i].w) + bubbleEnlargeDistSqr;
                if(isInside) {
                    break;
                }
            }

            // Once we know we're in one of the multibubble spheres, 
            // check if we're within any of the subtracted spheres.
            if(isInside) {
                for(int i = 0; i < _numSubMultiBubblesRegistered; i++) {
                    // A point counts as inside only if it lies in some additive sphere and clear
                    // of every subtractive one. The subtractive test uses SquareDistanceXZ, where
                    // the additive test uses SquareDistance.
                    isInside = pos.SquareDistanceXZ(_registeredSubMultiBubbles[i]) > MathHelper.Square(_registeredSubMultiBubbles[i].w) + bubbleEnlargeDistSqr;
                    if(!isInside) {
                        break;
                    }
                }
            }

            return isInside;
        }

        // Without registered multi-bubbles, only the first enabled bubble is tested.
        return pos.SquareDistance(_bubbles[0].transform.position) <= MathHelper.Square(_bubbles[0].transform.localScale.x) + bubbleEnlargeDistSqr;
    }

    static public bool AreBoundsInsideBubble(UnityEngine.Bounds bounds) {
        if(_bubbles.Count == 0) {
            return false;
        }

        if(_numMultiBubblesRegistered > 0 || _numSubMultiBubblesRegistered > 0) {
            // Check the multibubbles first.
            bool areInside = false;
            for(int i = 0; i < _numMultiBubblesRegistered; i++) {
                // Bounds takes a size, so the box here is as wide as the sphere's diameter.
                UnityEngine.Bounds bubbleBounds = new UnityEngine.Bounds(_registeredMultiBubbles[i], UnityEngine.Vector3.one * UnityEngine.Mathf.Abs(_registeredMultiBubbles[i].w) * 2f);
                // "Inside" here means the boxes overlap, so bounds that only touch the edge of a
                // box still count.
                areInside = bubbleBounds.Intersects(bounds);
                if(areInside) {
                    break;
                }
            }

            // Once we know we're in one of the multibubble spheres, 
            // check if we're within any of the subtracted spheres.
            if(areInside) {
                for(int i = 0; i < _numSubMultiBubblesRegistered; i++) {
                    UnityEngine.Bounds bubbleBounds = new UnityEngine.Bounds(_registeredSubMultiBubbles[i], UnityEngine.Vector3.one * UnityEngine.Mathf.Abs(_registeredSubMultiBubbles[i].w) * 2f);
                    // Like the point test, this keeps areInside only while the bounds stay clear
                    // of every subtractive box.
                    areInside = !bubbleBounds.Intersects(bounds);
                    if(!areInside) {
                        break;
                    }
                }
            }

            return areInside;
        }

        // This box takes all three scale axes, while the multi-bubble boxes use only w.
        UnityEngine.Bounds mainBubbleBounds = new UnityEngine.Bounds(_bubbles[0].transform.position, _bubbles[0].transform.localScale * 2f);

        return mainBubbleBounds.Intersects(bounds);
    }

    /// <summary>
    /// Fills every slot of both arrays with the filler and uploads them with zero lengths.
    /// </summary>
    private static void ResetMultiBubbles() {
        for(int i = 0; i < MAX_NUM_MULTIBUBBLES; i++) {
            _registeredMultiBubbles[i] = _registeredSubMultiBubbles[i] = NO_MULTIBUBBLE;
        }

        UnityEngine.Shader.SetGlobalVectorArray(_SHADER_MULTIBUBBLEPOINTS, _registeredMultiBubbles);
        UnityEngine.Shader.SetGlobalInt(_SHADER_MULTIBUBBLEPOINTS_LENGTH, 0);

        UnityEngine.Shader.SetGlobalVectorArray(_SHADER_SUBMULTIBUBBLEPOINTS, _registeredSubMultiBubbles);
        UnityEngine.Shader.SetGlobalInt(_SHADER_SUBMULTIBUBBLEPOINTS_LENGTH, 0);
    }

    /// <summary>
    /// ===================================================================================================
    /// MULTIBUBBLE (SUDJECTED SHADER BUBBLE)
    /// ===================================================================================================
    /// </summary>
    public void RegisterMultiBubble() {
        // Once ten bubbles of the same kind are registered, further ones are ignored and never get
        // a slot. UpdateMultiBubble's ownership check then stops them from writing anything.
        if((IsSubtractiveBubble ? _numSubMultiBubblesRegistered : _numMultiBubblesRegistered) < MAX_NUM_MULTIBUBBLES) {
            UnityEngine.Vector4 vec = new UnityEngine.Vector4(transform.position.x, transform.position.y, transform.position.z, transform.localScale.x);

            if(IsSubtractiveBubble) {
                _multiBubbleIndex = _numSubMultiBubblesRegistered;
                _registeredSubMultiBubbles[_multiBubbleIndex] = vec;
                _SubMultiBubbleLookup[_multiBubbleIndex] = this;
                _numSubMultiBubblesRegistered++;

                UnityEngine.Shader.SetGlobalVectorArray(_SHADER_SUBMULTIBUBBLEPOINTS, _registeredSubMultiBubbles);
                UnityEngine.Shader.SetGlobalInt(_SHADER_SUBMULTIBUBBLEPOINTS_LENGTH, _numSubMultiBubblesRegistered);
            } else {
                _multiBubbleIndex = _numMultiBubblesRegistered;
                _registeredMultiBubbles[_multiBubbleIndex] = vec;
                _MultiBubbleLookup[_multiBubbleIndex] = this;
                _numMultiBubblesRegistered++;

                UnityEngine.Shader.SetGlobalVectorArray(_SHADER_MULTIBUBBLEPOINTS, _registeredMultiBubbles);
                UnityEngine.Shader.SetGlobalInt(_SHADER_MULTIBUBBLEPOINTS_LENGTH, _numMultiBubblesRegistered);
            }
        }
    }

    public void UpdateMultiBubble() {
        // IsBright makes w negative. Both inside tests ignore the sign, since the point test
        // squares w and the bounds test takes Abs.
        int modifier = IsBright ? -1 : 1;
        if(IsSubtractiveBubble) {
            // The guard skips the write when this bubble's slot has been vacated, or now belongs
            // to another bubble.
            if(_multiBubbleIndex < _numSubMultiBubblesRegistered && _SubMultiBubbleLookup[_multiBubbleIndex] == this) {
                UnityEngine.Vector4 vec = new UnityEngine.Vector4(transform.position.x, transform.position.y, transform.position.z, transform.localScale.x * modifier);
                _registeredSubMultiBubbles[_multiBubbleIndex] = vec;
                UnityEngine.Shader.SetGlobalVectorArray(_SHADER_SUBMULTIBUBBLEPOINTS, _registeredSubMultiBubbles);
                UnityEngine.Shader.SetGlobalInt(_SHADER_SUBMULTIBUBBLEPOINTS_LENGTH, _numSubMultiBubblesRegistered);
            }
        } else {
            if(_multiBubbleIndex < _numMultiBubblesRegistered && _MultiBubbleLookup[_multiBubbleIndex] == this) {
                UnityEngine.Vector4 vec = new UnityEngine.Vector4(transform.position.x, transform.position.y, transform.position.z, transform.localScale.x * modifier);
                _registeredMultiBubbles[_multiBubbleIndex] = vec;
                UnityEngine.Shader.SetGlobalVectorArray(_SHADER_MULTIBUBBLEPOINTS, _registeredMultiBubbles);
                UnityEngine.Shader.SetGlobalInt(_SHADER_MULTIBUBBLEPOINTS_LENGTH, _numMultiBubblesRegistered);
            }
        }
    }

    // ShaderBubbles get destroyed often, so we need to do backfill removal
    public void UnregisterMultiBubble() {
        // Finds this bubble's slot and shifts every later entry down by one, updating each moved
        // bubble's index. For example, removing B from [A,B,C] leaves [A,C] with C's index now 1.
        // Entries at or beyond the new count are ignored by the loops here.
        bool removed = false;
        if(IsSubtractiveBubble) {
            for(int i = 0; i < _numSubMultiBubblesRegistered; i++) {
                if(!removed) {
                    if(_SubMultiBubbleLookup[i] == this) {
                        removed = true;
                        _SubMultiBubbleLookup[i] = null;
                        _registeredSubMultiBubbles[i] = NO_MULTIBUBBLE;
                    }
                } else if(removed) {
                    _SubMultiBubbleLookup[i - 1] = _SubMultiBubbleLookup[i];
                    _SubMultiBubbleLookup[i]._multiBubbleIndex = i - 1;
                    _registeredSubMultiBubbles[i - 1] = _registeredSubMultiBubbles[i];
                }
            }
            if(removed) {
                _numSubMultiBubblesRegistered--;
                UnityEngine.Shader.SetGlobalVectorArray(_SHADER_SUBMULTIBUBBLEPOINTS, _registeredSubMultiBubbles);
                UnityEngine.Shader.SetGlobalInt(_SHADER_SUBMULTIBUBBLEPOINTS_LENGTH, _numSubMultiBubblesRegistered);
            }
        } else {
            for(int i = 0; i < _numMultiBubblesRegistered; i++) {
                if(!removed) {
                    if(_MultiBubbleLookup[i] == this) {
                        removed = true;
                        _MultiBubbleLookup[i] = null;
                        _registeredMultiBubbles[i] = NO_MULTIBUBBLE;
                    }
                } else if(removed) {
                    _MultiBubbleLookup[i - 1] = _MultiBubbleLookup[i];
                    _MultiBubbleLookup[i]._multiBubbleIndex = i - 1;
                    
                    _registeredMultiBubbles[i - 1] = _registeredMultiBubbles[i];
                }
            }

            if(removed) {
                _numMultiBubblesRegistered--;
                UnityEngine.Shader.SetGlobalVectorArray(_SHADER_MULTIBUBBLEPOINTS, _registeredMultiBubbles);
                UnityEngine.Shader.SetGlobalInt(_SHADER_MULTIBUBBLEPOINTS_LENGTH, _numMultiBubblesRegistered);
            }
        }
    }
}
