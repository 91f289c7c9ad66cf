using System;
using System.Collections;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// The base script of every view: a RectTransform placed in code.
    ///
    /// Layout model. Every coordinate is in the parent's rectangle, in units, with the origin at
    /// the parent's top-left corner and y growing downwards: Left/Top are the distances from the
    /// parent's left/top edge to this rectangle's left/top edge, Right = Left + Width and
    /// Bottom = Top + Height; Position is (Left, Top), Center is (CenterX, CenterY). Setting Right,
    /// Bottom, CenterX or CenterY moves the rectangle and keeps its size; setting Width/Height/Size
    /// keeps Left and Top. Views are made with <see cref="Create{T}"/>: the new object gets its
    /// RectTransform (anchored and pivoted at the parent's top-left, so anchoredPosition is
    /// (Left, -Top) and sizeDelta the size), then Awake runs, then <see cref="Initialize"/> (once; it
    /// builds the children), and Create returns. Views added with a plain AddComponent are
    /// initialized in Start.
    /// <see cref="Layout(float, float, float, float, float, float, float, float)"/> places this rect
    /// in its parent with its present size: the point (anchX, anchY) of the parent (0..1 of its
    /// width and height, 0 = left/top) and the point (x, y) of this rect (0..1 of its own size)
    /// are made to meet, then the rect is moved by marginX - right to the right and by
    /// marginY - bottom downwards. Layout() centres it; Layout(LayoutParams) takes the same values.
    /// <see cref="LayoutChildren"/> is where a view sizes and places its children (usually sizing
    /// with Size or TrimSize, then Layout or the edge setters). A change of size, or
    /// NeedsLayoutChildren = true, marks the view; each frame, in LateUpdate, every top-most view
    /// runs <see cref="LayoutChildrenIfNeeded"/> over its subtree, parents before children, so a
    /// marked view lays out its children once before the frame ends. Call LayoutChildrenIfNeeded
    /// (or LayoutChildren) to lay out at once.
    /// Active is the GameObject's active flag and Hidden its opposite: a view is hidden with
    /// Hidden = true or Active = false, and shown with Hidden = false or Active = true.
    /// </summary>
    public class UIRect : MonoBehaviourWithLog
    {
        /// <summary>
        /// A position far outside any screen, for views moved out of sight.
        /// </summary>
        public static readonly Vector2 InactivePosition = new Vector2(-100000f, -100000f);

        private bool initialized;

        private bool destroyed;

        private float alpha = 1f;

        private Coroutine alphaAnimation;

        private Coroutine positionAnimation;

        private Coroutine scaleAnimation;

        private Coroutine sizeAnimation;

        public bool NeedsLayoutChildren { get; set; }

        public RectTransform RectTransform
        {
            get
            {
                if (!(transform is RectTransform))
                {
                    gameObject.AddComponent<RectTransform>();
                }
                return (RectTransform)transform;
            }
        }

        public Transform Parent
        {
            get => transform.parent;
            set => transform.SetParent(value, false);
        }

        /// <summary>
        /// The view this one is placed in, or null when its parent is not a view.
        /// </summary>
        public UIRect ParentRect => transform.parent != null ? transform.parent.GetComponent<UIRect>() : null;

        public Vector2 ParentSize
        {
            get
            {
                RectTransform p = transform.parent as RectTransform;
                return p != null ? p.rect.size : Vector2.zero;
            }
        }

        public float Width
        {
            get => RectTransform.rect.width;
            set => Size = new Vector2(value, Height);
        }

        public float Height
        {
            get => RectTransform.rect.height;
            set => Size = new Vector2(Width, value);
        }

        public Vector2 Size
        {
            get => RectTransform.rect.size;
            set
            {
                Vector2 old = Size;
                if (old == value)
                {
                    return;
                }
                Vector2 position = Position;
                RectTransform.sizeDelta += value - old;
                Position = position;
                NeedsLayoutChildren = true;
            }
        }

        public float Left
        {
            get => RectTransform.localPosition.x + RectTransform.rect.x - ParentRectangle().x;
            set => Move(value - Left, 0f);
        }

        public float Top
        {
            get
            {
                Rect p = ParentRectangle();
                Rect r = RectTransform.rect;
                return p.y + p.height - (RectTransform.localPosition.y + r.y + r.height);
            }
            set => Move(0f, value - Top);
        }

        public float Right
        {
            get => Left + Width;
            set => Left = value - Width;
        }

        public float Bottom
        {
            get => Top + Height;
            set => Top = value - Height;
        }

        public float CenterX
        {
            get => Left + Width / 2f;
            set => Left = value - Width / 2f;
        }

        public float CenterY
        {
            get => Top + Height / 2f;
            set => Top = value - Height / 2f;
        }

        public Vector2 Center
        {
            get => new Vector2(CenterX, CenterY);
            set
            {
                CenterX = value.x;
                CenterY = value.y;
            }
        }

        public Vector2 Position
        {
            get => new Vector2(Left, Top);
            set => Move(value.x - Left, value.y - Top);
        }

        public float Z
        {
            get => transform.localPosition.z;
            set
            {
                Vector3 p = transform.localPosition;
                transform.localPosition = new Vector3(p.x, p.y, value);
            }
        }

        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public bool ActiveInHierarchy => gameObject.activeInHierarchy;

        public bool HiddenInHierarchy => !ActiveInHierarchy;

        /// <summary>
        /// The opposite of Active.
        /// </summary>
        public bool Hidden
        {
            get => !Active;
            set => Active = !value;
        }

        /// <summary>
        /// Kept for the view's own use (fades); nothing is drawn here.
        /// </summary>
        public virtual float Alpha
        {
            get => alpha;
            set => alpha = value;
        }

        /// <summary>
        /// Makes a view of type T (a new GameObject with a RectTransform, named after the type unless
        /// a name is given), under parent if not null, then runs its Initialize.
        /// </summary>
        public static T Create<T>(Transform parent = null, string name = null) where T : UIRect
        {
            GameObject go = NewViewObject(name ?? typeof(T).Name, typeof(T));
            T rect = go.AddComponent<T>();
            Place(go, parent);
            rect.InitializeIfNeeded();
            return rect;
        }

        /// <summary>
        /// Makes a view of type T as Create does, with a TController added to its object before
        /// its Initialize runs (so that Initialize finds the controller).
        /// </summary>
        public static T Create<T, TController>(Transform parent = null, string name = null) where T : UIRect where TController : Component
        {
            GameObject go = NewViewObject(name ?? typeof(T).Name, typeof(T));
            T rect = go.AddComponent<T>();
            go.AddComponent<TController>();
            Place(go, parent);
            rect.InitializeIfNeeded();
            return rect;
        }

        // The object is anchored at the top left before any of its scripts wakes. A screen gets
        // its own Canvas, whose disabling hides the whole screen.
        private static GameObject NewViewObject(string name, Type type)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            AnchorAtTopLeft((RectTransform)go.transform);
            if (typeof(UIScreen).IsAssignableFrom(type))
            {
                go.AddComponent<Canvas>();
            }
            return go;
        }

        // The new object is placed under its parent after its scripts woke (as a root it is active),
        // so that a view made under an inactive parent is awake when its Initialize runs.
        private static void Place(GameObject go, Transform parent)
        {
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        public void SetAsFirstSibling()
        {
            transform.SetAsFirstSibling();
        }

        public void SetAsLastSibling()
        {
            transform.SetAsLastSibling();
        }

        public bool IsDestroyed()
        {
            return destroyed || this == null;
        }

        /// <summary>
        /// Places this rect in its parent, see the class summary.
        /// </summary>
        public void Layout(float anchX = 0.5f, float anchY = 0.5f, float x = 0.5f, float y = 0.5f, float marginX = 0f, float marginY = 0f, float right = 0f, float bottom = 0f)
        {
            Vector2 parent = ParentSize;
            Vector2 size = Size;
            Position = new Vector2(
                anchX * parent.x - x * size.x + marginX - right,
                anchY * parent.y - y * size.y + marginY - bottom);
        }

        public void Layout(LayoutParams layoutParams)
        {
            Layout(layoutParams.AnchX, layoutParams.AnchY, layoutParams.X, layoutParams.Y, layoutParams.MarginX, layoutParams.MarginY, layoutParams.Right, layoutParams.Bottom);
        }

        public void SetScale(float scale)
        {
            transform.localScale = new Vector3(scale, scale, 1f);
        }

        /// <summary>
        /// Scales the width and height, keeping the depth's scale.
        /// </summary>
        public void SetScaleXY(float scale)
        {
            transform.localScale = new Vector3(scale, scale, transform.localScale.z);
        }

        /// <summary>
        /// This rect's position (Left, Top) in the rectangle of ancestor; false if ancestor is not
        /// above it.
        /// </summary>
        public bool TryGetPositionInParent(UIRect ancestor, out Vector2 position)
        {
            position = Vector2.zero;
            if (ancestor == null)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t == ancestor.transform)
                {
                    return true;
                }
                UIRect rect = t.GetComponent<UIRect>();
                if (rect == null)
                {
                    return false;
                }
                position += rect.Position;
            }
            return false;
        }

        public void LayoutChildrenIfNeeded()
        {
            if (NeedsLayoutChildren && initialized)
            {
                NeedsLayoutChildren = false;
                LayoutChildren();
            }
            LayoutSubtree(transform);
        }

        public void SetAlphaAnimated(float target, float duration, Action completed = null)
        {
            StopAlphaAnimation();
            float from = Alpha;
            alphaAnimation = Animate(duration, t => Alpha = Mathf.Lerp(from, target, t), completed);
        }

        public void StopAlphaAnimation()
        {
            if (alphaAnimation != null)
            {
                StopCoroutine(alphaAnimation);
                alphaAnimation = null;
            }
        }

        public void SetPositionAnimated(Vector2 target, float duration, Action completed = null)
        {
            if (positionAnimation != null)
            {
                StopCoroutine(positionAnimation);
            }
            Vector2 from = Position;
            positionAnimation = Animate(duration, t => Position = from + (target - from) * t, completed);
        }

        public void SetScaleAnimated(Vector3 target, float duration)
        {
            if (scaleAnimation != null)
            {
                StopCoroutine(scaleAnimation);
            }
            Vector3 from = transform.localScale;
            scaleAnimation = Animate(duration, t => transform.localScale = Vector3.Lerp(from, target, t), null);
        }

        public void SetSizeAnimated(Vector2 target, float duration)
        {
            if (sizeAnimation != null)
            {
                StopCoroutine(sizeAnimation);
            }
            Vector2 from = Size;
            sizeAnimation = Animate(duration, t => Size = from + (target - from) * t, null);
        }

        /// <summary>
        /// Runs step from 0 to 1 over duration seconds, one step a frame, then completed; at once
        /// when the duration is not positive or the object is inactive.
        /// </summary>
        protected Coroutine Animate(float duration, Action<float> step, Action completed)
        {
            if (duration <= 0f || !isActiveAndEnabled)
            {
                step(1f);
                completed?.Invoke();
                return null;
            }
            return StartCoroutine(AnimateRoutine(duration, step, completed));
        }

        private IEnumerator AnimateRoutine(float duration, Action<float> step, Action completed)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                step(elapsed / duration);
                yield return null;
                elapsed += Time.deltaTime;
            }
            step(1f);
            completed?.Invoke();
        }

        protected virtual void Awake()
        {
            AnchorAtTopLeft(RectTransform);
        }

        // A rectangle still at the engine's centred defaults is anchored and pivoted at the
        // parent's top-left corner.
        private static void AnchorAtTopLeft(RectTransform rectTransform)
        {
            if (rectTransform.anchorMin == new Vector2(0.5f, 0.5f) && rectTransform.anchorMax == new Vector2(0.5f, 0.5f) && rectTransform.pivot == new Vector2(0.5f, 0.5f))
            {
                Vector2 size = rectTransform.sizeDelta;
                rectTransform.anchorMin = new Vector2(0f, 1f);
                rectTransform.anchorMax = new Vector2(0f, 1f);
                rectTransform.pivot = new Vector2(0f, 1f);
                rectTransform.sizeDelta = size;
                rectTransform.anchoredPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// Builds the view's children; runs once, after Awake.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Sizes and places the children; see the class summary for when it runs.
        /// </summary>
        protected virtual void LayoutChildren()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void Start()
        {
            InitializeIfNeeded();
        }

        protected virtual void Update()
        {
        }

        protected virtual void LateUpdate()
        {
            Transform parent = transform.parent;
            if (parent == null || parent.GetComponentInParent<UIRect>(true) == null)
            {
                LayoutChildrenIfNeeded();
            }
        }

        protected virtual void OnDestroy()
        {
            destroyed = true;
        }

        private void InitializeIfNeeded()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            Initialize();
            NeedsLayoutChildren = true;
        }

        private static void LayoutSubtree(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                UIRect rect = child.GetComponent<UIRect>();
                if (rect != null)
                {
                    rect.LayoutChildrenIfNeeded();
                }
                else
                {
                    LayoutSubtree(child);
                }
            }
        }

        private Rect ParentRectangle()
        {
            RectTransform p = transform.parent as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private void Move(float dx, float dy)
        {
            if (dx == 0f && dy == 0f)
            {
                return;
            }
            Vector3 p = transform.localPosition;
            transform.localPosition = new Vector3(p.x + dx, p.y - dy, p.z);
        }
    }
}
