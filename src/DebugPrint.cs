/*
 * Singleton MonoBehaviour that queues debug drawing requests: text at 2D screen positions, text at
 * 3D world positions, a stack of timed messages, and background rectangles. Each Print call builds
 * a DebugPrintData, whose constructor measures the text with its GUIStyle, appends it to the
 * matching list and enables the component. All request methods carry
 * Conditional("DEBUG_PRINT_ENABLED"), so in builds without that symbol the calls and their
 * argument expressions are removed at the call sites.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugPrint : MonoBehaviour
{
    public int DefaultTextSize = 20;
    public int StackTextSize = 20;
    public float StackDuration = 10.0f;
    
    /// <summary>
    /// Public and settable, so outside code can assign or clear the instance that Instance returns.
    /// </summary>
    public static DebugPrint _instance = null;
    public static bool exists { get {return _instance != null;} }

    private List<DebugRect> mDebugBgs = new List<DebugRect>();
    private List<DebugPrintData> mDebugPrint2DData = new List<DebugPrintData>();
    private List<DebugPrintData> mDebugPrint3DData = new List<DebugPrintData>();
    private List<DebugPrintData> mDebugPrintStack = new List<DebugPrintData>();

    /// <summary>
    /// Multiplies the explicit size given to the sized overloads, truncated to int: with 1.5, size
    /// 20 becomes 30; with 0.5, size 15 becomes 7.
    /// </summary>
    private float mTextScale = 1.0f;
    /// <summary>
    /// Overloads without a size argument use this value as is, without applying mTextScale again.
    /// </summary>
    private int mScaledDefaultTextSize = 14;
    private int mScaledStackTextSize = 20;

    /// <summary>
    /// On first access, looks for a GameObject named "[System]", creates it if none is found, and
    /// adds a new DebugPrint component to it.
    /// </summary>
    public static DebugPrint Instance
    {
        get
        {
            if( _instance == null )
            {
                var go = GameObject.Find( "[System]" );
                if( go == null )
                {
                    go = new GameObject( "[System]" );
                }

                _instance = go.AddComponent<DebugPrint>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// mSize is computed once in the constructor; the Text and Colour setters change the style or
    /// content but leave mSize as measured.
    /// </summary>
    public class DebugPrintData
    {
        public DebugPrintData( Vector3 position, string text, Color colour, int size, float duration, Font font = null )
        {
            mPosition = position;
            mDuration = duration;

            ( mStyle.normal.textColor ) = colour;
            mStyle.fontSize = size;
            mStyle.font = font;

            mContent.text = text;
            mSize = mStyle.CalcSize( mContent );
        }

        public Color Colour
        {
            set => mStyle.normal.textColor = value;
        }

        public string Text
        {
            set => mContent.text = value;
        }

        public Vector3 mPosition;
        public GUIStyle mStyle = new GUIStyle();
        public GUIContent mContent = new GUIContent();
        public float mDuration;
        public Vector2 mSize;
    };

    public class DebugRect
    {
        public DebugRect( Rect rect, float duration = 0.0f )
        {
            mDuration = duration;
            mRect = rect;
        }

        public Rect mRect;
        public float mDuration;
    };


    /// <summary>
    /// Duration 0 is passed by every overload that takes no duration argument.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print2D( float posX, float posY, string text )
    {
        mDebugPrint2DData.Add( new DebugPrintData( new Vector3( posX, posY, 0.0f ), text, Color.black, mScaledDefaultTextSize, 0.0f ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print2D( float posX, float posY, string text, Color colour )
    {
        mDebugPrint2DData.Add( new DebugPrintData( new Vector3( posX, posY, 0.0f ), text, colour, mScaledDefaultTextSize, 0.0f ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print2DShadow( float posX, float posY, string text, Color colour )
    {
        // The black copy is offset by one unit on both axes and added before the coloured copy;
        // DevColours.Black is a Color32 and converts implicitly to Color.
        mDebugPrint2DData.Add( new DebugPrintData( new Vector3( posX + 1.0f, posY + 1.0f, 0.0f), text, DevColours.Black, mScaledDefaultTextSize, 0.0f ) );
        mDebugPrint2DData.Add( new DebugPrintData( new Vector3( posX , posY, 0.0f ), text, colour, mScaledDefaultTextSize, 0.0f ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print2D( float posX, float posY, string text, Color colour, int size )
    {
        mDebugPrint2DData.Add( new DebugPrintData( new Vector3( posX, posY, 0.0f ), text, colour, (int)(size * mTextScale), 0.0f ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print2D( float posX, float posY, string text, Color colour, int size, float duration )
    {
        mDebugPrint2DData.Add( new DebugPrintData( new Vector3( posX, posY, 0.0f ), text, colour, (int)(size * mTextScale), duration ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print3D( Vector3 position, string text )
    {
        mDebugPrint3DData.Add( new DebugPrintData( position, text, Color.black, mScaledDefaultTextSize, 0.0f ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print3D( Vector3 position, string text, Color colour )
    {
        mDebugPrint3DData.Add( new DebugPrintData( position, text, colour, mScaledDefaultTextSize, 0.0f ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print3D( Vector3 position, string text, Color colour, int size )
    {
        mDebugPrint3DData.Add( new DebugPrintData( position, text, colour, (int)(size * mTextScale), 0.0f ) );
        this.enabled = true;
    }

    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print3D( Vector3 position, string text, Color colour, int size, float duration )
    {
        mDebugPrint3DData.Add( new DebugPrintData( position, text, colour, (int)( size * mTextScale ), duration ) );
        this.enabled = true;
    }

    /// <summary>
    /// Stack entries ignore position (Vector3.zero) and take StackDuration as read at the time of
    /// the call.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void PrintStack( string text, Color colour )
    {
        mDebugPrintStack.Add( new DebugPrintData( Vector3.zero, text, colour, mScaledStackTextSize, StackDuration ) );
        this.enabled = true;
    }

    /// <summary>
    /// Scales the caller's object in place, so queuing the same object twice scales it twice; with
    /// scale 2, font size 10 becomes 20 and then 40.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void Print2D( DebugPrintData data )
    {
        data.mStyle.fontSize = (int)(data.mStyle.fontSize * mTextScale );
        data.mSize *= mTextScale;
        mDebugPrint2DData.Add( data );
        this.enabled = true;
    }

    /// <summary>
    /// The rectangle is stored as given, with no text scaling applied.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_PRINT_ENABLED")]
    public void DrawRect( DebugRect rect )
    {
        mDebugBgs.Add( rect );
        this.enabled = true;
    }

}
