using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;
using Peltelix.Core;
using Rewired;

public class SmartConsole : MonoBehaviour
{
	#region Customisation

	private static Vector2 k_position		= new Vector2(0f, 0.2f);
	private static Vector2 k_fullPosition	= Vector2.zero;
	private static Vector2 k_hidePosition	= new Vector2(0f, 1.0f);

	public static bool ShowMenu { get; set; }

    static int s_flippy = 0;
    static bool s_blink = false;    
    static bool s_first = true;

    static float s_toggleCooldown = 0.0f;
    #endregion

	#region Public Properties

	public static bool ConsoleActive
	{
		get { return s_showConsole; }
	}

	public static bool DebugMenuActive
	{
		get { return ShowMenu; }
	}

	public delegate void ConsoleCommandFunction(string parameters);
    public delegate void MenuCallback(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem);
    public enum SmartMenuItemType
    {
        Button,
        Float,
        Bool,
        Int,
        String
    }

	#endregion

	#region Private Variables

    // Internal classes
    public class Command
	{
		public ConsoleCommandFunction 	m_callback;
		public string 					m_name;
		public string					m_paramsExample 	= "";
		public string 					m_help 				= "(no description)";
    }

    public class SmartMenuItem
    {
        public string TabText;
        public string Text;
		public MenuCallback Callback;
		public string StringParam;
		public System.Object ObjectParam;

        // Parent
        public SmartMenuItem Parent;
        public List<SmartMenuItem> SubMenu = new List<SmartMenuItem>();

        public Text TextWidget;
        public bool Selected;

        public MenuCallback UpdateTextCallback;

        public SmartMenuItemType Type;

        // Reflection data
        public System.Type ObjectType;
        public System.Object Obj;
        public string FieldName;
        public PropertyInfo Property;

        public virtual float GetFloatValue()
        {
            return 0;
        }

        public virtual int GetIntValue()
        {
            return 0;
        }

        public virtual bool GetBoolValue()
        {
            return false;
        }

        public virtual string GetStringValue()
        {
            return "";
        }

        public void Reflect(System.Type objectType, System.Object obj, string fieldName)
        {
            ObjectType = objectType;
            Obj = obj;
            FieldName = fieldName;
            Init();
        }

        public void Reflect(PropertyInfo property, object obj)
        {
            Property = property;
            Obj = obj;
            Init();
        }

        public void SetSelected(bool selected)
        {
            Selected = selected;
            if (TextWidget != null)
            {
                TextWidget.color = selected ? Color.yellow : Color.white;
            }
        }

        public virtual void Init()
        {

        }
    };

    public class SmartBoolMenuItem : SmartMenuItem
    {
        public bool? DefaultBool;
        public bool BoolValue;

        public override bool GetBoolValue()
        {
            if (Property != null)
            {
                return (bool)Property.GetValue(Obj, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    return (bool) field.GetValue(Obj);
            }

            return BoolValue;
        }

        public void SetBoolValue(bool value)
        {
            if (Property != null)
            {
                Property.SetValue(Obj, value, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    field.SetValue(Obj, value);
            }
            BoolValue = value;
        }

        public override void Init()
        {
            DefaultBool = GetBoolValue();
        }
    };

    public class SmartFlagMenuItem : SmartBoolMenuItem
    {
        public void OnFlagChanged(StateFlag flag, bool isSet)
        {
            SetBoolValue(isSet);
            RefreshMenuText(this);
        }
    };

    public class SmartFloatMenuItem : SmartMenuItem
    {
        public float Min = float.MinValue;
        public float Max = float.MaxValue;
        public float Inc = 0.1f;
        public float NumberValue;
        public string DecimalMask = "";
        public float? DefaultNumber;

        public override float GetFloatValue()
        {
            if (Property != null)
            {
                return (float)Property.GetValue(Obj, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    return (float) field.GetValue(Obj);
            }

            return NumberValue;
        }

        public void SetFloatValue(float value)
        {
            if (Property != null)
            {
                Property.SetValue(Obj, value, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    field.SetValue(Obj, value);
            }
            NumberValue = value;
        }

        public void AddToNumber(float amount)
        {
            float value = GetFloatValue();
            value += amount;
            SetFloatValue(Mathf.Clamp(value, Min, Max));
        }

        public override void Init()
        {
            DefaultNumber = GetFloatValue();
        }
    };

    public class SmartIntMenuItem : SmartMenuItem
    {
        public int Min = Int32.MinValue;
        public int Max = Int32.MaxValue;
        public int Inc = 1;
        public int NumberValue;
        public int? DefaultNumber;

        public override int GetIntValue()
        {
            if (Property != null)
            {
                return (int)Property.GetValue(Obj, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    return (int) field.GetValue(Obj);
            }

            return NumberValue;
        }

        public void SetIntValue(int value)
        {
            if (Property != null)
            {
                Property.SetValue(Obj, value, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    field.SetValue(Obj, value);
            }
            NumberValue = value;
        }

        public void AddToNumber(int amount)
        {
            int value = GetIntValue();
            value += amount;
            SetIntValue(Mathf.Clamp(value, Min, Max));
        }

        public override void Init()
        {
            DefaultNumber = GetIntValue();
        }
    };

    public class SmartStringMenuItem : SmartMenuItem
    {
        public string StringValue;
        public string DefaultString;

        public override string GetStringValue()
        {
            if (Property != null)
            {
                return (string)Property.GetValue(Obj, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    return (string) field.GetValue(Obj);
            }

            return StringValue;
        }

        public void SetStringValue(string value)
        {
            if (Property != null)
            {
                Property.SetValue(Obj, value, null);
            }
            else if (ObjectType != null)
            {
                FieldInfo field = ObjectType.GetField(FieldName);
                if (field != null)
                    field.SetValue(Obj, value);
            }
            StringValue = value;
        }

        public override void Init()
        {
            DefaultString = GetStringValue();
        }
    };

    public static string GetParameterName<T>(T item) where T : class
    {
        if(item == null)
            return string.Empty;

        return typeof(T).GetProperties()[0].Name;
    }

    public class Variable<T> : Command where T : new()
    {
        private T m_value;

        public Variable(string name)
        {
            Initialise(name, "", new T());
        }

        public Variable(string name, string description)
        {
            Initialise(name, description, new T());
        }

        public Variable(string name, T initialValue)
        {
            Initialise(name, "", initialValue);
        }

        public Variable(string name, string description, T initalValue)
        {
            Initialise(name, description, initalValue);
        }

        public static implicit operator T(Variable<T> var)
        {
            return var.m_value;
        }

        public void Set(T val)
        {
            m_value = val;
        }

        private void Initialise(string name, string description, T initalValue)
        {
            m_name			= name;
            m_help			= description;
            m_paramsExample	= "";
            m_value			= initalValue;

            m_callback		= new ConsoleCommandFunction(CommandFunction);
        }

        private static void CommandFunction(string parameters)
        {
            string[] splitParams = SmartConsole.CVarParameterSplit(parameters);
            if (splitParams.Length == 0)
            {
                return;
            }

            if (SmartConsole.s_variableDictionary.ContainsKey(splitParams[0]))
            {
                Variable<T> var = (SmartConsole.s_variableDictionary[splitParams[0]]) as Variable<T>;
                string logMsg = " is set to ";
                if (splitParams.Length == 2)
                {
                    var.SetFromString(splitParams[1]);
                    logMsg = " has been set to ";
                }

                WriteLine(var.m_name + logMsg + var.m_value);
            }
        }

        private void SetFromString(string value)
        {
			m_value = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    };

    private class AutoCompleteDictionary<T> : SortedDictionary<string, T>
    {
        private AutoCompleteComparer m_comparer;

        public AutoCompleteDictionary() : base(new AutoCompleteComparer())
        {
            // This just saves us another cast every time we use this
            m_comparer = base.Comparer as AutoCompleteComparer;
        }

        public T LowerBound(string lookupString)
        {
            m_comparer.Reset();
            ContainsKey(lookupString);
            return this[m_comparer.LowerBound];
        }

        public T UpperBound(string lookupString)
        {
            m_comparer.Reset();
            ContainsKey(lookupString);
            return this[m_comparer.UpperBound];
        }

        public T AutoCompleteLookup(string lookupString)
        {
            m_comparer.Reset();
            ContainsKey(lookupString);

            string matchingKey = (m_comparer.UpperBound == null) ? m_comparer.LowerBound : m_comparer.UpperBound;

            return this[matchingKey];
        }

        private class AutoCompleteComparer : IComparer<string>
        {
            private string m_lowerBound;
            private string m_upperBound;

            public string LowerBound
            {
                get
                {
                    return m_lowerBound;
                }
            }

            public string UpperBound
            {
                get
                {
                    return m_upperBound;
                }
            }

            public int Compare(string x, string y)
            {
                int compareResult = Comparer<string>.Default.Compare(x, y);
                if (compareResult >= 0)
                {
                    m_lowerBound = y;
                }
                if (compareResult <= 0)
                {
                    m_upperBound = y;
                }

                return compareResult;
            }

            public void Reset()
            {
                m_lowerBound = null;
                m_upperBound = null;
            }
        };

    };

	// Private variables
	private static Font 							s_font					= null;
	private static SmartConsole 					_instance;

	private const float 							k_animTime			= 0.4f;
	private const float 							k_lineSpace         = 0.050f; // fraction of screen width.

	private const int 								k_historyLines		= 40;

	private static UnityEngine.UI.Text              _historyText;
    public UnityEngine.UI.Text TextInput;
    public UnityEngine.UI.Text HistoryText;
    public UnityEngine.GameObject ConsoleGroup;
    public UnityEngine.GameObject MenuGroup;
    public RectTransform ConsoleWindow;

    public UnityEngine.UI.VerticalLayoutGroup MenuWrapper;
    public UnityEngine.UI.Text MenuItemPrefab;
    public UnityEngine.UI.Image MenuItemHighlight;

    public const string MENU_TAB_STR = "   ";
    private const float k_toogleCDTime = 0.35f;

    private static Variable<bool>                   s_drawFPS				= null;
    private static Variable<bool>                   s_drawFullConsole       = null;
    private static Variable<bool>                   s_consoleLock			= null;
	private static Variable<bool>					s_logging			    = null;

	private static GameObject                       s_fps                   = null;

	private static AutoCompleteDictionary<Command>	s_commandDictionary 	= new AutoCompleteDictionary<Command>();
	private static AutoCompleteDictionary<Command>	s_variableDictionary 	= new AutoCompleteDictionary<Command>();
	private static AutoCompleteDictionary<Command>	s_masterDictionary 		= new AutoCompleteDictionary<Command>();

    private static SmartMenuItem _rootMenu = new SmartMenuItem();
    private static SmartMenuItem _selectedMenu = null;
    private static bool _editingMenuItem = false;

    private int _nextMenuScrollDir = 0;
    private static bool _forceMenuRefresh = false;
    private static bool _doneMenuToggle = false;

	private static List<string>						s_commandHistory		= new List<string>();
	private static List<string>						s_outputHistory			= new List<string>();
	private static int								s_currentCommandHistoryIndex	= 0;

	private static string                       	s_lastExceptionCallStack = "(none yet)";
	private static string                       	s_lastErrorCallStack     = "(none yet)";
	private static string                       	s_lastWarningCallStack   = "(none yet)";
	private static string							s_currentInputLine		= "";
	private static float		 					s_visiblityLerp			= 0.0f;

	private static bool								s_showConsole			= false;

    #endregion

    #region Unity Functions

    void Awake()
    {
        if ( !gameObject.activeSelf )
        {
            return;
        }
        
        if (_instance != null)
        {
            // We only ever want console instance per scene
            return;
        }
        Initialise(this);
        ConsoleGroup.SetActive(false);
    }
    

    void OnDestroy()
    {
        if (_instance == this)
        {
            s_commandDictionary.Clear();
            s_variableDictionary.Clear();
            s_masterDictionary.Clear();
            Application.logMessageReceived -= LogHandler;

            _instance = null;
        }
    }
    void Update()
    {
        if ( !gameObject.activeSelf )
        {
            return;
        }

        if (s_first)
        {
            if (s_fps == null)
            {
                Debug.LogWarning("Some variables are null that really shouldn't be! Did you make code changes whilst paused? Be aware that such changes are not safe in general!");
                return;
            }

            s_first = false;
        }

        HandleInput();
            
        float visibilityTarget = s_visiblityLerp;
        if (s_showConsole)
        {
            s_visiblityLerp += Time.unscaledDeltaTime / k_animTime;
        }
        else
        {
            s_visiblityLerp -= Time.unscaledDeltaTime / k_animTime;
            if(s_visiblityLerp <= 0 && visibilityTarget > 0.0f)
            {
                ConsoleGroup.SetActive(false);				
            }
        }
        s_visiblityLerp = Mathf.Clamp01(s_visiblityLerp);
        ConsoleWindow.anchorMin = Vector2.Lerp(k_hidePosition, (s_drawFullConsole ? k_fullPosition : k_position), SmootherStep(s_visiblityLerp));

        // Make sure text is up to date all the time in case it's set by other things
        TextInput.text = ">" + s_currentInputLine + (s_blink ? "_" : "");

        if (ShowMenu && _editingMenuItem && _selectedMenu != null)
        {
            RefreshMenuText(_selectedMenu);
        }
        
        s_flippy++;
        s_flippy = s_flippy & 7;
        if (s_flippy == 0)
        {
            s_blink = !s_blink;
        }
            
        if (s_drawFPS)
        {
            
            var txt = s_fps.GetComponent<Text>();
            txt.text = (1.0f / Time.unscaledDeltaTime) + " fps ";
            s_fps.transform.position = new Vector3(0.8f, 1f, 0f);     
        }
        else
        {
            s_fps.transform.position = new Vector3(1f, 10f, 0f);     
        }
    }
    #endregion

    #region Debug Menu
    public static void UpdateMenus()
    {
        _instance.UpdateMenu();
    }

    private void UpdateMenu()
    {
        int siblingIndex = 0;
        DisplayMenu(_rootMenu, 0, ref siblingIndex, true);

        RefreshMenuSelection();
    }

    private void DisplayMenu(SmartMenuItem menuItem, int indentLevel, ref int siblingIndex, bool visible)
    {
        // Show/hide submenu
        bool submenuSelected = false;
        for (int i = 0; i < menuItem.SubMenu.Count; i++)
        {
            submenuSelected = submenuSelected || menuItem.SubMenu[i].Selected;
        }

        for (int i = 0; i < menuItem.SubMenu.Count; i++)
        {
            DisplayMenuItem(menuItem.SubMenu[i], indentLevel, ref siblingIndex, submenuSelected || indentLevel == 0);
        }

    }

    private void DisplayMenuItem(SmartMenuItem menuItem, int indentLevel, ref int siblingIndex, bool visible)
    {
        // Create render widget if we need it
        if (menuItem.TextWidget == null)
        {
            menuItem.TextWidget = Instantiate(MenuItemPrefab, MenuWrapper.transform);
            menuItem.TextWidget.gameObject.SetActive(true);

            string tab = "";
            for (int i = 0; i < indentLevel; i++)
            {
                tab += MENU_TAB_STR;
            }

            menuItem.TabText = tab;

            RefreshMenuText(menuItem);
        }
        else if (menuItem.UpdateTextCallback != null)
        {
            RefreshMenuText(menuItem);
        }


        // Apply 
        menuItem.TextWidget.transform.SetSiblingIndex(siblingIndex++);
        menuItem.TextWidget.gameObject.SetActive(visible);

        if ((menuItem == _selectedMenu) != menuItem.Selected)
        {
            menuItem.Selected = (menuItem == _selectedMenu);
            menuItem.TextWidget.color = menuItem.Selected ? Color.yellow : Color.white;
        }

        if (menuItem.SubMenu.Count > 0)
        {
            DisplayMenu(menuItem, indentLevel + 1, ref siblingIndex, visible);
        }

    }
    
    private void CycleMenuSelection(int dir)
    {
        SmartMenuItem parentMenu = _selectedMenu.Parent;

        if (parentMenu.SubMenu.Count > 1)
        {
            int nextIndex = parentMenu.SubMenu.IndexOf(_selectedMenu) + dir;
            if (nextIndex < 0)
            {
                nextIndex = parentMenu.SubMenu.Count - 1;
                dir = 1;
            }
            else if (nextIndex > parentMenu.SubMenu.Count - 1)
            {
                nextIndex = 0;
                dir = -1;
            }

            _selectedMenu.SetSelected(false);
            SetSelectedMenuItem(parentMenu.SubMenu[nextIndex]);
            _selectedMenu.SetSelected(true);

            UpdateMenuScrollPos(dir);
        }
    }

    private static void StopEditingMenuItem()
    {
        if (_editingMenuItem && _selectedMenu != null)
        {
            _editingMenuItem = false;
            RefreshMenuText(_selectedMenu);
        }
    }

    private static void SetSelectedMenuItem(SmartMenuItem newItem)
    {
        if (_selectedMenu != newItem)
        {
            StopEditingMenuItem();
            _selectedMenu = newItem;

            if (_selectedMenu != null)
            { 
                _instance.MenuItemHighlight.gameObject.SetActive(true);

                if (newItem.TextWidget != null)
                {
                    _instance.MenuItemHighlight.transform.parent = newItem.TextWidget.transform;
                }

                _instance.MenuItemHighlight.rectTransform.sizeDelta = new Vector2(0, 0);
                _instance.MenuItemHighlight.rectTransform.anchoredPosition = new Vector2(0, 0);

            }
            else
            {
                _instance.MenuItemHighlight.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateMenuScrollPos(int dir)
    {
        // Update scroll position
        float totalMenuHeight = MenuWrapper.preferredHeight;
        RectTransform wrapperRect = MenuWrapper.transform as RectTransform;

        if (totalMenuHeight < MenuGroup.GetComponent<RectTransform>().rect.height)
        {
            // No need to scroll, just align to top
            wrapperRect.anchoredPosition = new Vector2(0, 0);
        }
        else
        {
            float selectedHeight = -_selectedMenu.TextWidget.rectTransform.anchoredPosition.y;
            if (dir == 1)
            {
                float minScroll = 0;

                float maxScroll = selectedHeight - MenuGroup.GetComponent<RectTransform>().rect.height + _selectedMenu.TextWidget.rectTransform.rect.height;
                float scroll = Mathf.Max(minScroll, maxScroll);

                if (scroll > wrapperRect.anchoredPosition.y)
                {
                    wrapperRect.anchoredPosition = new Vector2(0, scroll);
                }
            }
            else
            {
                if (selectedHeight < wrapperRect.anchoredPosition.y)
                {
                    wrapperRect.anchoredPosition = new Vector2(0, selectedHeight);
                }
            }
        }
    }

    private void RefreshMenuSelection()
    {
        ClearAllMenuSelections(_rootMenu);

        if(_selectedMenu == null)
        {
            SetSelectedMenuItem(_rootMenu.SubMenu.Count > 0 ? _rootMenu.SubMenu[0] : _rootMenu);
        }

        SmartMenuItem item = _selectedMenu;
        while (item != null && item != _rootMenu)
        {
            item.SetSelected(true);
            item = item.Parent;
        }
    }

    private void ClearAllMenuSelections(SmartMenuItem menuItem)
    {
        for (int i = 0; i < menuItem.SubMenu.Count; i++)
        {
            ClearAllMenuSelections(menuItem.SubMenu[i]);
        }
        menuItem.SetSelected(false);
    }

    public static void ShowSubMenu(SmartMenuItem menu)
    {
        if (menu.SubMenu.Count > 0)
        {
            SetSelectedMenuItem(menu.SubMenu[0]);
            _selectedMenu.SetSelected(true);
            _instance.UpdateMenu();
            _instance._nextMenuScrollDir = 1;
        }
    }

    private void PressMenuItem()
    {
        if (_selectedMenu != null)
        {
            if (_selectedMenu.SubMenu.Count > 0)
            {
                // Move selection to first submenu item
                SetSelectedMenuItem(_selectedMenu.SubMenu[0]);
                _selectedMenu.SetSelected(true);

                UpdateMenu();
                _nextMenuScrollDir = 1;
            }
            else if (_selectedMenu.Type == SmartMenuItemType.Float ||
                     _selectedMenu.Type == SmartMenuItemType.Int ||
                     _selectedMenu.Type == SmartMenuItemType.Bool)
            {
                // "Pressing" toggles between options
                AdjustMenuValue(1);
            }
            else if (_selectedMenu.Type == SmartMenuItemType.String)
            {
                if (_editingMenuItem)
                {
                    StopEditingMenuItem();               
                }
                else
                {
                    _editingMenuItem = true;
                }
            }
            else if (_selectedMenu.Callback != null)
            {
                _selectedMenu.Callback(this, _selectedMenu);
            }

            // Refresh the menu item's text if there's a callback specified
            if (_selectedMenu != null && _selectedMenu.UpdateTextCallback != null)
            {
                RefreshMenuText(_selectedMenu);
            }
        }
    }

    private float _menuAdjustDuration = 0f;

    private void AdjustMenuValue(float dir)
    {
        if (_selectedMenu.Type == SmartMenuItemType.Float)
        {
            SmartFloatMenuItem item = _selectedMenu as SmartFloatMenuItem;
            if (item != null)
            {
                item.AddToNumber(dir * item.Inc  *  ((_menuAdjustDuration > 2f) ? 5f : 1f));
                if (_selectedMenu.Callback != null)
                {
                    _selectedMenu.Callback(this, _selectedMenu);
                }
                RefreshMenuText(_selectedMenu);
            }
        }
        else if (_selectedMenu.Type == SmartMenuItemType.Int)
        {
            SmartIntMenuItem item = _selectedMenu as SmartIntMenuItem;
            if (item != null)
            {
                item.AddToNumber((int)dir * item.Inc);
                if (_selectedMenu.Callback != null)
                {
                    _selectedMenu.Callback(this, _selectedMenu);
                }
                RefreshMenuText(_selectedMenu);
            }
        }
        else if (_selectedMenu.Type == SmartMenuItemType.Bool)
        {
            var item = _selectedMenu as SmartBoolMenuItem;
            if (item != null)
            {
                item.SetBoolValue(!item.GetBoolValue());
                if (_selectedMenu.Callback != null)
                {
                    _selectedMenu.Callback(this, _selectedMenu);
                }
                RefreshMenuText(_selectedMenu);

            }
        }
    }

    private void MenuBack()
    {
        if (_selectedMenu != null)
        {
            if (_selectedMenu.Parent != _rootMenu)
            {
                // Go up a menu level
                _selectedMenu.SetSelected(false);
                SetSelectedMenuItem(_selectedMenu.Parent);

                UpdateMenu();
                _nextMenuScrollDir = -1;
            }
        }
    }

    public static void RefreshMenuText(SmartMenuItem menuItem)
    {
        if (menuItem.TextWidget != null)
        {
            if (menuItem.UpdateTextCallback != null)
            {
                menuItem.UpdateTextCallback(_instance, menuItem);
            }

            string str = menuItem.TabText + menuItem.Text;

            if (menuItem.Type == SmartMenuItemType.Float)
            {
                SmartFloatMenuItem item = menuItem as SmartFloatMenuItem;
                if (item != null)
                {
                    float val = item.GetFloatValue();
                    string formattedVal = string.Format(item.DecimalMask, val);

                    float defaultVal = item.DefaultNumber.HasValue ? item.DefaultNumber.Value : 0f;

                    // Highlight non-default values
                    if (!Mathf.Approximately(val, defaultVal))
                    {
                        formattedVal = "<color=#ff77ff>" + formattedVal + "</color>";
                    }

                    str = str + " <" + formattedVal + ">";

                    // Display default value in secondary colour
                    if (!Mathf.Approximately(val, defaultVal))
                    {
                        str += string.Format("  <color=#777777>[" + item.DecimalMask + "]</color>", defaultVal);
                    }
                }                                   
            }
            else if (menuItem.Type == SmartMenuItemType.Int)
            {
                SmartIntMenuItem item = menuItem as SmartIntMenuItem;
                if (item != null)
                {
                    int val = item.GetIntValue();
                    string formattedVal = string.Format("{0}", val);

                    // Highlight non-default values
                    if (val != item.DefaultNumber)
                    {
                        formattedVal = "<color=#ff77ff>" + formattedVal + "</color>";
                    }

                    str = str + " <" + formattedVal + ">";

                    // Display default value in secondary colour
                    if (val != item.DefaultNumber)
                    {
                        str += string.Format("  <color=#777777>[{0}]</color>", item.DefaultNumber);
                    }
                }
            }
            else if (menuItem.Type == SmartMenuItemType.Bool)
            {
                SmartBoolMenuItem item = menuItem as SmartBoolMenuItem;
                if (item != null)
                {
                    bool val = item.GetBoolValue();
                    string formattedVal = string.Format("{0}", val);

                    // Highlight non-default values
                    if (val != item.DefaultBool)
                    {
                        formattedVal = "<color=#ff77ff>" + formattedVal + "</color>";
                    }

                    str = str + " <" + formattedVal + ">";

                    // Display default value in secondary colour
                    if (val != item.DefaultBool)
                    {
                        str += string.Format("  <color=#777777>[{0}]</color>", item.DefaultBool);
                    }
                }
            }
            else if (menuItem.Type == SmartMenuItemType.String)
            {
                SmartStringMenuItem item = menuItem as SmartStringMenuItem;
                if (item != null)
                {
                    string typingHighlights = "";
                    if(_editingMenuItem && _selectedMenu == menuItem)
                    { 


                        typingHighlights = "<color=#00ffff" + (s_blink ? "ff>" : "00>")+ "_</color>";

                    }


                    string val = item.GetStringValue();

                    // Highlight non-default values
                    if (val != item.DefaultString)
                    {
                        val= "<color=#ff77ff>" + val + "</color>";
                    }

                    str += string.Format(" <{0}{1}>", val, typingHighlights);

                    // Display default value in secondary colour
                    if (val != item.DefaultString)
                    {
                        str += string.Format("  <color=#777777>[{0}]</color>", item.DefaultString);
                    }
                }
            }

            if (menuItem.SubMenu.Count > 0)
            {
                str += "...";
            }

            menuItem.TextWidget.text = str;
        }        
    }

    private static MenuItemType RegisterMenuItem<MenuItemType>(string menuText, MenuCallback callback, string stringParam, object objectParam, SmartMenuItem parent = null) where MenuItemType : SmartMenuItem, new()
    {
        parent = (parent == null ? _rootMenu : parent);

        MenuItemType menuItem = new MenuItemType();
        menuItem.Text = menuText;
        menuItem.Callback = callback;
        menuItem.StringParam = stringParam;
        menuItem.ObjectParam = objectParam;
        menuItem.Parent = parent;
        menuItem.Type = SmartMenuItemType.Button;

        parent.SubMenu.Add(menuItem);

        return menuItem;
    }

    public static SmartMenuItem RegisterMenuItem(string menuText, MenuCallback callback = null, string stringParam = null, object objectParam = null, SmartMenuItem parent = null)
    {
        return RegisterMenuItem<SmartMenuItem>(menuText, callback, stringParam, objectParam, parent);
    }

    public static SmartMenuItem RegisterMenuItemNumber(string menuText, float value, float min, float max, float increment, int numDecimalPlaces, MenuCallback callback, SmartMenuItem parent = null)
    {
        SmartFloatMenuItem item = RegisterMenuItem<SmartFloatMenuItem>(menuText, callback, null, null, parent);

        item.NumberValue = value;
        item.Min = min;
        item.Max = max;
        item.Inc = increment;
        item.DecimalMask = "{0:0";
        if (numDecimalPlaces > 0)
        {
            item.DecimalMask += ".";
        }
        for (int i = 0; i < numDecimalPlaces; i++)
        {
            item.DecimalMask += "0";
        }
        item.DecimalMask += "}";
        item.Type = SmartMenuItemType.Float;

        return item;
    }

    public static SmartMenuItem RegisterMenuItemInt(string menuText, int value, int min, int max, MenuCallback callback, SmartMenuItem parent = null)
    {
        SmartIntMenuItem item = RegisterMenuItem<SmartIntMenuItem>(menuText, callback, null, null, parent);

        item.NumberValue = value;
        item.Min = min;
        item.Max = max;
        item.Inc = 1;
        item.Type = SmartMenuItemType.Int;

        return item;
    }

    public static SmartMenuItem RegisterMenuItemBool(string menuText, bool value, MenuCallback callback, SmartMenuItem parent = null)
    {
        var item = RegisterMenuItem<SmartBoolMenuItem>(menuText, callback, null, null, parent);
        item.DefaultBool = value;
        item.BoolValue = value;
        item.Type = SmartMenuItemType.Bool;

        return item;
    }

    /// <summary>
    /// Registers a list of state flags for debug purposes only
    /// </summary>
    /// <param name="list"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static SmartMenuItem RegisterStateFlagList(StateList list, SmartMenuItem parent = null)
    {
        SmartMenuItem menu = RegisterMenuItem(list.name, null, "", null, parent);

        foreach (StateList sublist in list.SubLists)
        {
            RegisterStateFlagList(sublist, menu);
        }

        foreach (StateFlag flag in list.States)
        {
            RegisterMenuItemStateFlag(flag, menu);
        }

        return menu;
    }

    /// <summary>
    /// Registers a list of masters of state flags for debug purposes only
    /// </summary>
    /// <param name="list"></param>
    /// <param name="name"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static SmartMenuItem RegisterMasterStates(StateMasterList list, string name = "State Flags", SmartMenuItem parent = null)
    {
        SmartMenuItem menu = RegisterMenuItem(name, null, "", null, parent);

        foreach (StateList sublist in list.StateLists)
        {
            RegisterStateFlagList(sublist, menu);
        }

        return menu;
    }

    /// <summary>
    /// Registers a state flag for debug purposes only
    /// </summary>
    /// <param name="flag"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static SmartMenuItem RegisterMenuItemStateFlag(StateFlag flag, SmartMenuItem parent = null)
    {
        var item = RegisterMenuItem<SmartFlagMenuItem>(flag.Name, OnToggleStateFlag, null, null, parent);
        item.DefaultBool = flag.IsSet;
        item.BoolValue = flag.IsSet;
        item.Type = SmartMenuItemType.Bool;
        item.ObjectParam = flag;

        flag.OnFlagChanged += item.OnFlagChanged;

        return item;
    }

    private static void OnToggleStateFlag(SmartConsole consoleWindow, SmartMenuItem menuItem)
    {
        var flag = menuItem.ObjectParam as StateFlag;
        flag.Set(menuItem.GetBoolValue());
        RefreshMenuText(menuItem);
    }

    public static SmartMenuItem RegisterMenuItemString(string menuText, string value, MenuCallback callback, SmartMenuItem parent = null)
    {
        SmartStringMenuItem item = RegisterMenuItem<SmartStringMenuItem>(menuText, callback, null, null, parent);

        item.StringValue = value;
        item.Type = SmartMenuItemType.String;

        return item;
    }

    public static SmartMenuItem RegisterMenuItemsForObject(string name, System.Object obj, SmartMenuItem parent = null)
    {
        Type objectType = obj.GetType();

        // Get reflected variables and functions from shell.
        FieldInfo[] fieldInfo = objectType.GetFields();

        SmartMenuItem item = null;

        foreach (FieldInfo info in fieldInfo)
        {
            System.Object xValue = info.GetValue(obj);
            if (xValue is float)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemNumber(info.Name, (float)xValue, float.MinValue, float.MaxValue, 0.1f, 2, null, item).Reflect(objectType, obj, info.Name);
            }
            else if (xValue is int)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemInt(info.Name, (int)xValue, int.MinValue, int.MaxValue, null, item).Reflect(objectType, obj, info.Name);
            }
            else if (xValue is bool)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemBool(info.Name, (bool)xValue, null, item).Reflect(objectType, obj, info.Name);
            }
            else if (xValue is string)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemString(info.Name, (string)xValue, null, item).Reflect(objectType, obj, info.Name);
            }
        }

        BindingFlags bindingFlags = BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public;
        if (obj != null)
        {
            bindingFlags |= BindingFlags.Instance;
        }
        // Get reflected variables and functions from shell.
        PropertyInfo[] propInfo = objectType.GetProperties(bindingFlags);

        foreach (PropertyInfo info in propInfo)
        {
            // Must be valid
            if (info.IsDefined(typeof(ObsoleteAttribute), true))
            {
                continue;
            }

            // Must be both read/write
            if (!info.CanRead)
            {
                continue;
            }

            if (!info.CanWrite)
            {
                continue;
            }

            // Get initial value so we can work out the correct type
            System.Object xValue = info.GetValue(obj, null);
            if (xValue is float)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemNumber(info.Name, (float)xValue, float.MinValue, float.MaxValue, 0.1f, 2, null, item).Reflect(info, obj);
            }
            else if (xValue is int)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemInt(info.Name, (int)xValue, int.MinValue, int.MaxValue, null, item).Reflect(info, obj);
            }
            else if (xValue is bool)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemBool(info.Name, (bool)xValue, null, item).Reflect(info, obj);
            }
            else if (xValue is string)
            {
                if (item == null)
                {
                    item = RegisterMenuItem(name, null, null, null, parent);
                }

                RegisterMenuItemString(info.Name, (string)xValue, null, item).Reflect(info, obj);
            }
        }

        return item;
    }

    public static void UnregisterMenuItem(SmartMenuItem menu)
    {
        if (menu != null && menu.Parent != null)
        {
            // Recurse and unregister all children first
            for (int i = menu.SubMenu.Count - 1; i >= 0; i--)
            {
                UnregisterMenuItem(menu.SubMenu[i]);
            }

            SmartMenuItem parent = menu.Parent;
            if (_selectedMenu == menu)
            {
                if (parent != _rootMenu)
                {
                    // Make selection first item on parent menu
                    SetSelectedMenuItem(menu.Parent);
                }
                else
                {
                    // Don't do what is effectively a menu closure

                    // ...but move it up a bit to make remaining menu items visible
                    if (_instance != null)
                        _instance.CycleMenuSelection(-1);

                    _forceMenuRefresh = true;
                }
            }


            menu.Parent.SubMenu.Remove(menu);

            if (menu.TextWidget != null)
            {
                Destroy(menu.TextWidget.gameObject);
            }
        }
    }
    #endregion

    #region Public Functions
    public static void Clear()
    {
        s_outputHistory.Clear();
        SetStringsOnHistoryElements();
    }
    
    public static void Print(string message)
    {
        WriteLine(message);
    }
        
    public static void WriteLine(string message)
    {
        s_outputHistory.Add(DeNewLine(message));
        s_currentCommandHistoryIndex = s_outputHistory.Count - 1;

        SetStringsOnHistoryElements();
    }
        
    public static void ExecuteLine( string inputLine)
    {	
        WriteLine(">" + inputLine);
        string[] splitParams = CComParameterSplit(inputLine);
        if (splitParams.Length == 0)
        {
            return;
        }

        if (s_masterDictionary.ContainsKey(splitParams[0]))
        {
            s_commandHistory.Add(inputLine);
            s_masterDictionary[splitParams[0]].m_callback(inputLine);
        }
        else
        {
            WriteLine("Unrecognised command or variable name: " + splitParams[0]);
        }
    }

    public static void RemoveCommandIfExists(string name)
    {
        s_commandDictionary.Remove(name);
        s_masterDictionary.Remove(name);
    }

    public static void RegisterCommand(string name, string exampleUsage, string helpDescription, ConsoleCommandFunction callback)
    {
        Command command 			= new Command();
        command.m_name 				= name;
        command.m_paramsExample 	= exampleUsage;
        command.m_help 				= helpDescription;
        command.m_callback 			= callback;

        s_commandDictionary.Add(name, command);
        s_masterDictionary.Add(name, command);
    }

    public static void RegisterCommand(string name, string helpDescription, ConsoleCommandFunction callback)
    {
        RegisterCommand(name, "", helpDescription, callback);
    }
		
    public static void RegisterCommand(string name, ConsoleCommandFunction callback)
    {
        RegisterCommand(name, "", "(no description)", callback);
    }

    public static Variable<T> CreateVariable<T>(string name, string description, T initialValue) where T : new()
    {
        if (s_variableDictionary.ContainsKey(name))
        {
            Debug.LogError("Tried to add already existing console variable!");
            return null;
        }
        Variable<T> var = new Variable<T>(name, description, initialValue);
        s_variableDictionary.Add(name, var);
        s_masterDictionary.Add(name, var);
        return var;
    }

    public static Variable<T> CreateVariable<T>(string name, string description) where T : new()
    {
        return CreateVariable<T>(name, description, new T());
    }

    public static Variable<T> CreateVariable<T>(string name) where T : new()
    {
        return CreateVariable<T>(name, "");
    }

    public static void DestroyVariable<T>(Variable<T> variable) where T : new()
    {
        s_variableDictionary.Remove(variable.m_name);
        s_masterDictionary.Remove(variable.m_name);
    }


    #endregion

    #region Private Functions

    // ====== Console command callbacks ======
    private static void Help( string parameters)
    {
        foreach (Command cmd in s_commandDictionary.Values)
        {
            string outputStr = cmd.m_name;
            for (int i = cmd.m_name.Length; i < 25; i++)
            {
                outputStr += " ";
            }
				
            if (cmd.m_paramsExample.Length > 0)
            {
                outputStr += " example: " + cmd.m_paramsExample;
            }
            else
            {
                outputStr += "          ";
            }
				
            for (int i = cmd.m_paramsExample.Length; i < 35; i++)
            {
                outputStr += " ";
            }
				
            WriteLine(outputStr + cmd.m_help);
        }
    }
        
    private static void Echo( string parameters)
    {
        string outputString = "";
        string[] splitParams = CComParameterSplit(parameters);
        for (int i = 1; i < splitParams.Length; ++i)
        {
            outputString += splitParams[i] + " ";
        }
        if (outputString.EndsWith(" "))
        {
            outputString = outputString.Substring(0, outputString.Length - 1);
        }
        WriteLine(outputString);
    }
        
    private static void Clear( string parameters)
    {
        Clear();
    }

    private static void LastExceptionCallStack( string parameters)
    {
        DumpCallStack(s_lastExceptionCallStack);
    }

    private static void LastErrorCallStack( string parameters)
    {
        DumpCallStack(s_lastErrorCallStack);
    }

    private static void LastWarningCallStack( string parameters)
    {
        DumpCallStack(s_lastWarningCallStack);
    }

    private static void Quit( string parameters)
    {
        Application.Quit();
    }

    private static void ListCvars( string parameters)
    {
        foreach (Command cmd in s_variableDictionary.Values)
        {
            string outputStr = cmd.m_name;
            for (int i = cmd.m_name.Length; i < 50; i++)
            {
                outputStr += " ";
            }
            WriteLine(outputStr + cmd.m_help);
        }
    }

    // Private init work
    private static void Initialise(SmartConsole instance)
    {
        _instance = instance;
        Application.logMessageReceived += LogHandler;

        InitialiseCommands();
        InitialiseVariables();
        InitialiseUI(instance);
    }

    private void HandleInput()
    {
        s_toggleCooldown += ((Time.unscaledDeltaTime < 0.0166f) ? 0.0166f : Time.unscaledDeltaTime);
        if (s_toggleCooldown < k_toogleCDTime)
        {
            return;
        }

        int keyNumber = 0;

        AssignJoysticksToSystemPlayer();

        if (keyNumber != 0 || Input.GetKeyUp(KeyCode.BackQuote))
        {
            if (!s_consoleLock)
            {
                s_showConsole = !s_showConsole;
                if (s_showConsole)
                {
                    ConsoleGroup.SetActive(true);
                    UpdateMenu();

                    s_currentInputLine = "";
                }

                // Sync menu active state
                if (MenuGroup.activeSelf != ShowMenu)
                {
                    MenuGroup.SetActive(ShowMenu);
                    ConsoleGroup.SetActive(!ShowMenu);
                    TextInput.gameObject.SetActive(!ShowMenu);
                }
            }
            s_toggleCooldown = 0.0f;
        }

        // Handle debug menu toggle using a combination of keys
        Player systemPlayer = ReInput.players.GetSystemPlayer();
        if (_doneMenuToggle)
        {
            _doneMenuToggle = systemPlayer.GetButton("DebugMenu1") && systemPlayer.GetButton("DebugMenu2");
        }
        else if (systemPlayer.GetButton("DebugMenu1") && systemPlayer.GetButton("DebugMenu2"))
        {
            _doneMenuToggle = true;

            ShowMenu = !ShowMenu;
            s_showConsole = ShowMenu;

            if (ShowMenu)
            {
                // Activate menu group
                MenuGroup.SetActive(ShowMenu);
                ConsoleGroup.SetActive(!ShowMenu);
                TextInput.gameObject.SetActive(!ShowMenu);

                UpdateMenu();
                _forceMenuRefresh = true;
            }
        }

        if (ShowMenu)
        {
            // Handle /automatic/ repeating scrolling to sync with fade out timing
            if (_nextMenuScrollDir != 0)
            {
                UpdateMenuScrollPos(_nextMenuScrollDir);
                _nextMenuScrollDir = 0;
            }
            else if (_forceMenuRefresh && s_visiblityLerp == 1.0f)
            {
                _forceMenuRefresh = false;
                UpdateMenuScrollPos(-1);
                UpdateMenuScrollPos(1);
            }


            if (_editingMenuItem)
            {
                if (HandleMenuInput())
                {
                    _menuAdjustDuration = 0f;
                    return;
                }
            }

            if (systemPlayer.GetButton("SelectRight"))
            {
                _menuAdjustDuration += Time.unscaledDeltaTime;
                if (systemPlayer.GetButtonRepeating("SelectRight"))
                {
                    AdjustMenuValue(1);
                }
            }
            else if (systemPlayer.GetButton("SelectLeft"))
            {
                _menuAdjustDuration += Time.unscaledDeltaTime;
                if (systemPlayer.GetButtonRepeating("SelectLeft"))
                {
                    AdjustMenuValue(-1);
                }
            }
            else
            {
                _menuAdjustDuration = 0f;


                if (systemPlayer.GetButtonRepeating("SelectUp"))
                {
                    CycleMenuSelection(-1);
                }
                else if (systemPlayer.GetButtonRepeating("SelectDown"))
                {
                    CycleMenuSelection(1);
                }
                else if (systemPlayer.GetButtonDown("Confirm"))
                {
                    PressMenuItem();
                }
                else if (systemPlayer.GetButtonDown("UICancel"))
                {
                    MenuBack();
                }
            }
        }
        else
        {
            _menuAdjustDuration = 0f;

            if (s_commandHistory.Count > 0)
            {
                bool historyScrolled = false;
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    historyScrolled = true;
                    s_currentCommandHistoryIndex--;
                }
                else if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    historyScrolled = true;
                    s_currentCommandHistoryIndex++;
                }

                if (historyScrolled)
                {
                    s_currentCommandHistoryIndex = Mathf.Clamp(s_currentCommandHistoryIndex, 0, s_commandHistory.Count - 1);
                    s_currentInputLine = s_commandHistory[s_currentCommandHistoryIndex];
                }
            }

            HandleTextInput();
        }
    }

    public void Close()
    {
        _doneMenuToggle = true;
        ShowMenu = false;

        s_showConsole = ShowMenu;
    }

    /// <summary>
    /// Rewired setup doesn't assign the first connected joystick to the system player by default, so hacking it
    /// </summary>
    private void AssignJoysticksToSystemPlayer()
    {
        Player systemPlayer = ReInput.players.GetSystemPlayer();
        if (systemPlayer.controllers.joystickCount > 0)
        {
            return;
        }

        IList<Joystick> joysticks = ReInput.controllers.Joysticks;

        if (joysticks.Count > 0)
        {
            Joystick firstJoystick = joysticks[0];
            systemPlayer.controllers.AddController(firstJoystick, false);
        }
    }

    private static void InitialiseCommands()
    {
        // ====== CONSOLE ENTRIES ======
        RegisterCommand("clear", "clear the console log", Clear);
        RegisterCommand("help", "displays help information for console command where available", Help);
        RegisterCommand("list", "lists all currently registered console variables", ListCvars);
        RegisterCommand("print", "print <string>", "writes <string> to the console log", Echo);
        RegisterCommand("quit", "quit the game (not sure this works with iOS/Android)", Quit);

        // Output debugging call stacks
        RegisterCommand("callstack.warning", "display the call stack for the last warning message", LastWarningCallStack);
        RegisterCommand("callstack.error", "display the call stack for the last error message", LastErrorCallStack);
        RegisterCommand("callstack.exception", "display the call stack for the last exception message", LastExceptionCallStack);

    }

    private static void InitialiseVariables()
    {
#if UNITY_IPHONE && !UNITY_EDITOR
		s_drawFPS		= CreateVariable<bool>("show.fps", "whether to draw framerate counter or not", true);
#else
        s_drawFPS = CreateVariable<bool>("show.fps", "whether to draw framerate counter or not", false);
#endif
        s_drawFullConsole = CreateVariable<bool>("console.fullscreen", "whether to draw the console over the whole screen or not", false);
        s_consoleLock	= CreateVariable<bool>("console.lock", "whether to allow showing/hiding the console", false);
        s_logging		= CreateVariable<bool>("console.log", "whether to redirect log to the console", true);
    }

    private static void InitialiseUI(SmartConsole instance)
    {
		_historyText	= instance.HistoryText;
		// special
        s_fps			= instance.AddChildWithGUIText("FPSCounter");		
        instance.Layout();
    }

    private GameObject AddChildWithGUIText(string name)
    {
		return AddChildWithComponent<Text>(name);
    }

    private GameObject AddChildWithComponent<T>(string name) where T : Component
    {
        GameObject go = new GameObject();
        go.AddComponent<T>();
        go.transform.parent = transform;
        go.name = name;

        return go;
    }

    private static bool HandleMenuInput()
    {
        if (_selectedMenu == null)
        {
            return false;
        }

        
        SmartStringMenuItem item = _selectedMenu as SmartStringMenuItem;
        string str = item.GetStringValue();

        string inputString = Input.inputString;
        for (int i = 0; i < inputString.Length; i++)
        {
            char c = inputString[i];
            switch (c)
            {
                case '\b':
                {
                    str = str.Length > 0 ? str.Substring(0, str.Length - 1) : "";
                    item.SetStringValue(str);
                    break;
                }
                case '\n':
                case '\r':
                {
                    StopEditingMenuItem();
                    break;
                }
                default:
                {
                        str += c.ToString();
                        item.SetStringValue(str);
                        break;
                }
            }
        }

        return Input.inputString.Length > 0;

    }

    private static void HandleTextInput()
    { 
        bool hadTab = false;

        string inputString = Input.inputString;
        for (int i = 0; i < inputString.Length; i++)
        {
            char c = inputString[i];
            switch (c)
            {
                case '\b':
                    {
                        s_currentInputLine = s_currentInputLine.Length > 0 ? s_currentInputLine.Substring(0, s_currentInputLine.Length - 1) : "";
                        break;
                    }
                case '\n':
                case '\r':
                    {
                        // Execute and clear command line
                        ExecuteCurrentLine();
                        s_currentInputLine = "";

                        break;
                    }
                case '\t':
                    {
                        AutoComplete();
                        hadTab = true;
                        break;
                    }
                default:
                    {
                        s_currentInputLine += c.ToString();
                        break;
                    }
            }
        }

        if (!hadTab)
        {
            // Try force failsafe for tabs
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                AutoComplete();
            }
        }
    }

    private static void ExecuteCurrentLine()
    {
        ExecuteLine( s_currentInputLine);
    }

    private static void AutoComplete()
    {
        string[] splitParams = CComParameterSplit(s_currentInputLine);
        if (splitParams.Length == 0)
        {
            return;
        }
			
        Command matchingCommand = s_masterDictionary.AutoCompleteLookup(splitParams[0]);
        int splitIndex = 0;
        do 
        {
            splitIndex = matchingCommand.m_name.IndexOf(".", splitIndex + 1);
        } while (splitIndex > 0 && splitIndex < splitParams[0].Length);
        string matchedString = matchingCommand.m_name;
        if (splitIndex >= 0)
        {
            matchedString = matchingCommand.m_name.Substring(0, splitIndex + 1);
        }
			
        if (matchedString.Length < s_currentInputLine.Length)
        {
            // Remove last character - this is so we can cycle around possible matches rather than
            // using the auto complete as a toggle between two matches by pressing tab twice
            if (AutoCompleteTailString("true") || AutoCompleteTailString("false") || AutoCompleteTailString("True")
                || AutoCompleteTailString("False") || AutoCompleteTailString("TRUE") || AutoCompleteTailString("FALSE"))
            {
                return;
            }
        }
        else if (matchedString.Length >= s_currentInputLine.Length)
        {	
            s_currentInputLine = matchedString;
        }
    }

    private static bool AutoCompleteTailString(string tailString)
    {
        for (int i = 1; i < tailString.Length; ++i)
        {
            if (s_currentInputLine.EndsWith(" " + tailString.Substring(0, i)))
            {
                s_currentInputLine = s_currentInputLine.Substring(0, s_currentInputLine.Length - 1) + tailString.Substring(i - 1);
                return true;
            }
        }
        return false;
    }

    private void Layout()
    {
		float currY = 0.0f;
		LayoutTextAtY(s_fps, currY);
    }

    private static void LayoutTextAtY(GameObject o, float y)
    {
        o.transform.localPosition = new Vector3(0.0f, y, 0.0f);
        o.GetComponent<Text>().fontStyle = FontStyle.Normal;
        o.GetComponent<Text>().font = s_font;
    }

    private static void SetStringsOnHistoryElements()
    {
        if (_historyText == null)
        {
            return;
        }

        _historyText.text = "";
        for (int i = k_historyLines; i >= 0; --i)
        {
            if (s_outputHistory.Count - 1 - i >= 0)
            {
                string line = s_outputHistory[s_outputHistory.Count - 1 - i];
                _historyText.text += line;
                if (i > 0)
                {
                    _historyText.text += "\n";
                }
            }
        }
    }

    private static bool IsInputCoordInBounds(Vector2 inputCoordinate)
    {
        return (inputCoordinate.x < k_lineSpace * Screen.width) && (inputCoordinate.y > 0.95f * Screen.height);
    }

    private static void LogHandler(string message, string stack, LogType type)
    {
        if (!s_logging)
        {
            return;
        }

        const string k_exceptionTag = "[Debug.LogException]: ";
        const string k_warningTag	= "[Debug.LogWarning]:   ";
        const string k_infoTag		= "[Debug.Log]:          ";
        const string k_logTag		= "[Debug.LogError]:     ";
        const string k_assertTag	= "[Assert]:             ";

        if (message.Contains("out of view frustum"))
        {
            return;
        }
        string tag = k_infoTag;
        switch (type)
        {               
            case LogType.Assert:
                            tag	= k_assertTag;
                            break;
            case LogType.Warning:
                            tag					= k_warningTag;
                            s_lastWarningCallStack	= stack;
                            break;
            case LogType.Error:
                            tag					= k_logTag;
                            s_lastErrorCallStack     = stack;
                            break;
            case LogType.Exception:
                {
                    tag						= k_exceptionTag;
                    s_lastExceptionCallStack	= stack;
                    break;
                }

        }

        WriteLine(tag + message);
    }

    public static string[] CComParameterSplit(string parameters)
    {
        return parameters.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static string[] CComParameterSplit(string parameters, int requiredParameters)
    {
        string[] splitParams = CComParameterSplit(parameters);
        if (splitParams.Length < requiredParameters + 1)
        {
            WriteLine("Error: not enough parameters for command. Expected " + requiredParameters + " found " + (splitParams.Length - 1));
        }
        if (splitParams.Length > requiredParameters + 1)
        {
            int numToStrip = splitParams.Length - 1 - requiredParameters;
            WriteLine("Warning: " + numToStrip + "additional parameters will be dropped:");
            for (int i = splitParams.Length - numToStrip; i < splitParams.Length; i++)
            {
                WriteLine("\"" + splitParams[i] + "\"");
            }
        }
        return splitParams;
    }

    private static string[] CVarParameterSplit(string parameters)
    {
        string[] splitParams = CComParameterSplit(parameters);
			
        if (splitParams.Length == 0)
        {
            WriteLine("Error: not enough parameters to set or display the value of a console variable.");
        }
        if (splitParams.Length > 2)
        {
            int numToStrip = splitParams.Length - 2;
            WriteLine("Warning: " + numToStrip + "additional parameters will be dropped:");
            for (int i = splitParams.Length - numToStrip; i < splitParams.Length; i++)
            {
                WriteLine("\"" + splitParams[i] + "\"");
            }
        }
        return splitParams;			
    }

    private static string DeNewLine(string message)
    {
        return message.Replace("\n", " | ");
    }

    private static void DumpCallStack(string stackString)
    {
        string[] splitString = stackString.Split(new char[] { '\r', '\n' });
        if (splitString.Length == 0)
        {
            return;
        }

        int stringsToSkip = 0;

        while(stringsToSkip < splitString.Length && splitString[splitString.Length - 1 - stringsToSkip].Length == 0)
        {
            stringsToSkip++;
        }
     
        int stringsToScan = splitString.Length - stringsToSkip;

        for (int i = 0; i < stringsToScan; ++i)
        {
            WriteLine((i + 1).ToString() + ((i < 9) ? "  " : " ") + splitString[i]);
        }
    }

    private float SmootherStep(float t)
    {
        return ((6 * t - 15) * t + 10) * t * t * t;
    }
    #endregion
}
