// Stand-in for the LoopScrollRect plug-in's base class (UnityEngine.UI.LoopScrollRect): keeps the items of indices [itemTypeStart, itemTypeEnd) under content, taken from prefabSource and sized by GetPreferredSize; each LateUpdate hands the view's and the content's bounds to UpdateItems.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LoopScrollRect : UIBehaviour
    {
        public LoopScrollPrefabSource prefabSource = new LoopScrollPrefabSource();
        public int totalCount;
        public LoopScrollBaseData[] dataSource = new LoopScrollBaseData[0];
        public float threshold = 100f;
        public float contentSpacing;
        public RectTransform content;
        public RectTransform viewport;

        protected int itemTypeStart;
        protected int itemTypeEnd;
        protected int directionSign;
        protected GridLayoutGroup m_GridLayout;
        readonly List<Transform> m_Items = new List<Transform>();
        readonly List<float> m_Sizes = new List<float>();

        protected RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

        protected abstract float GetPreferredSize(int index);
        protected abstract float GetDimension(Vector2 vector);
        protected abstract Vector2 GetVector(float value);
        protected abstract bool UpdateItems(Bounds viewBounds, Bounds contentBounds);

        protected override void Awake()
        {
            m_GridLayout = content.GetComponent<GridLayoutGroup>();
        }

        float ContentSize()
        {
            float size = 0f;
            foreach (float s in m_Sizes)
            {
                size += s;
            }
            return size;
        }

        // The content is laid out along x from the view's left edge (0) shifted by its anchoredPosition.
        protected virtual void LateUpdate()
        {
            if (content == null)
            {
                return;
            }
            Rect view = viewRect.rect;
            // Items are placed along x only, with no contentSpacing between them, whatever axis
            // GetDimension picks. The plug-in lays out both horizontal and vertical lists and adds
            // the spacing.
            float start = content.anchoredPosition.x, size = ContentSize();
            var viewBounds = new Bounds(new Vector3(view.width / 2f, 0f, 0f), new Vector3(view.width, view.height, 0f));
            var contentBounds = new Bounds(new Vector3(start + size / 2f, 0f, 0f), new Vector3(size, view.height, 0f));
            if (UpdateItems(viewBounds, contentBounds))
            {
                float x = 0f;
                for (int i = 0; i < m_Items.Count; i++)
                {
                    Vector3 p = m_Items[i].localPosition;
                    m_Items[i].localPosition = new Vector3(x, p.y, p.z);
                    x += m_Sizes[i];
                }
                content.sizeDelta = new Vector2(x, content.sizeDelta.y);
            }
        }

        Transform NewItem()
        {
            Transform item = prefabSource.GetObject().transform;
            item.SetParent(content, false);
            return item;
        }

        protected float NewItemAtEnd()
        {
            // With a negative totalCount this adds nothing, while the plug-in reads a negative
            // count as an endless list.
            if (itemTypeEnd >= totalCount)
            {
                return 0f;
            }
            float size = GetPreferredSize(itemTypeEnd);
            m_Items.Add(NewItem());
            m_Sizes.Add(size);
            itemTypeEnd++;
            return size;
        }

        protected float NewItemAtStart()
        {
            if (itemTypeStart <= 0)
            {
                return 0f;
            }
            itemTypeStart--;
            float size = GetPreferredSize(itemTypeStart);
            Transform item = NewItem();
            item.SetAsFirstSibling();
            m_Items.Insert(0, item);
            m_Sizes.Insert(0, size);
            content.anchoredPosition += GetVector(size);
            return size;
        }

        protected float DeleteItemAtStart()
        {
            if (m_Items.Count == 0)
            {
                return 0f;
            }
            float size = m_Sizes[0];
            prefabSource.ReturnObject(m_Items[0]);
            m_Items.RemoveAt(0);
            m_Sizes.RemoveAt(0);
            itemTypeStart++;
            content.anchoredPosition -= GetVector(size);
            return size;
        }

        protected float DeleteItemAtEnd()
        {
            if (m_Items.Count == 0)
            {
                return 0f;
            }
            int last = m_Items.Count - 1;
            float size = m_Sizes[last];
            prefabSource.ReturnObject(m_Items[last]);
            m_Items.RemoveAt(last);
            m_Sizes.RemoveAt(last);
            itemTypeEnd--;
            return size;
        }
    }
}
