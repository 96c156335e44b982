/*
 * Displays the name and location of the course behind a SceneSelection, plus a locked badge that
 * may show the star count needed. InitCourse binds the component to its selector once and
 * subscribes to language changes, then takes one of two paths. A course with no holes shows fixed
 * "coming soon" keys and hides the lock. Otherwise it stores the course's own keys, refreshes the
 * lock state, caches the font size and the lock badge's base height, and fills the texts. Update
 * then rescales the card each frame for portrait screens.
 */
using Peltelix.Core;
using UnityEngine;
using UnityEngine.UI;

public class CourseUI3D : MonoBehaviour
{
    public Text NameText;
    public Text LocationText;
    public Text NameText2;
    public Text LocationText2;
    private string _nameLoc;
    private string _locationLoc;
    public RectTransform RectTransform;
    public GameObject LockedGroup;
    public Text StarsNeededText;
    [System.NonSerialized]
    public SceneSelection Selector;
    [System.NonSerialized]
    public Vector2 CachedScreenPos;
    [System.NonSerialized]
    public bool HasCachedScreenPos;
    [System.NonSerialized]
    public int CachedFontSize;
    [System.NonSerialized]
    public Vector3 Pos;
    private float _lockedY;
    private CourseData _course;
    public CanvasGroup Group;
    public GameObject Star;
    public float FocusedFontScale = 0.6f;

    public CourseData Course
    {
        get
        {
            return _course;
        }
    }

    public void InitCourse(SceneSelection selector)
    {
        if (Selector == null)
        {
            Selector = selector;
            Pos = selector.transform.position;
            _course = selector.Course;

            // Removing the handler before adding it keeps a single subscription if the binding
            // code runs again.
            Localization.onLocalize -= OnLanguageChanged;
            Localization.onLocalize += OnLanguageChanged;
        }

        // A course with an empty Holes array is treated as a placeholder entry rather than a
        // playable one.
        if (_course.Holes.Length == 0)
        {
            _locationLoc = "LOC_NewCourse";
            _nameLoc = "LOC_ComingSoon";
            NameText.text = NameText2.text = Localization.Get(_locationLoc);
            LockedGroup.gameObject.SetActive(false);
            StarsNeededText.gameObject.SetActive(false);
            LocationText.text = LocationText2.text = Localization.Get(_nameLoc);
        }
        else
        {
            _locationLoc = _course.Location;
            _nameLoc = _course.Name;

            RefreshLockedStatus();

            CachedFontSize = NameText.resizeTextMaxSize;
            // This base height is what Update offsets from in portrait, so it must be read before
            // any frame moves the badge.
            _lockedY = LockedGroup.transform.localPosition.y;

            OnLanguageChanged();
        }
    }

    public void RefreshLockedStatus()
    {
        // Too few stars wins over CanPlay: with 10 stars and 12 required, the badge shows "12" and
        // the star icon unless the unlock-all cheat flag is set.
        if (GameScene.Instance.GameData.GetNumStars() < _course.StarsRequired && !GameData.HasUnlockedAllByCheat)
        {
            LockedGroup.gameObject.SetActive(true);
            StarsNeededText.text = string.Format("{0}", _course.StarsRequired);
            Star.gameObject.SetActive(true);
        }
        else if (!_course.CanPlay)
        {
            // The player has enough stars, but the course is still locked, so the badge appears
            // with no number or star icon.
            LockedGroup.gameObject.SetActive(true);
            StarsNeededText.text = "";
            Star.gameObject.SetActive(false);
        }
        else
        {
            LockedGroup.gameObject.SetActive(false);
        }
    }

    public void OnDestroy()
    {
        Localization.onLocalize -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        // Each key is written to both text pairs so they always match the current language.
        NameText.text = NameText2.text = Localization.Get(_nameLoc);
        LocationText.text = LocationText2.text = Localization.Get(_locationLoc);
    }

    private void Update()
    {
        // Portrait is detected purely by width being less than height, giving scale 0.7, or 0.6
        // when the IPhoneX flag is also set.
        bool isShort = Screen.width < Screen.height;
        float scale = isShort ? 0.7f : 1f;
        if (GameUI.IsIPhoneX & isShort)
        {
            scale = 0.6f;
        }

        transform.localScale = new Vector3(scale, scale, scale);

        {
            var localPos = LockedGroup.transform.localPosition;
            // In portrait the badge sits 100 units above its cached height, for example -50
            // becomes 50, and landscape restores the cached value.
            localPos.y = isShort ? _lockedY + 100f : _lockedY;
            LockedGroup.transform.localPosition = localPos;
        }

        // Forces the name colour to full opacity and copies it to the location text.
        Color col = NameText.color;
        col.a = 1f;
        NameText.color = LocationText.color = col;
    }
}
