/*
 * Horizontal form of the loop scroll rect: it supplies item widths, maps the scroll axis to
 * negative x, and adds or removes items at either edge of the content as the view moves past them.
 * Item width comes from the grid cell when a GridLayoutGroup is present, otherwise from the item's
 * data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Loop Horizontal Scroll Rect", 50)]
    [DisallowMultipleComponent]
    public class LoopHorizontalScrollRect : LoopScrollRect
    {
        protected override float GetPreferredSize(int index)
        {
            // Width is spacing plus item width; with spacing 10 and a grid cell 100 wide this is
            // 110. An index beyond the data yields only the spacing.
            float size = contentSpacing;
            if (m_GridLayout != null)
            {
                size += m_GridLayout.cellSize.x;
            }
            else if (index < dataSource.Length)
            {
                size += dataSource[index].GetSize();
            }
            return size;
        }

        protected override float GetDimension(Vector2 vector)
        {
            // The sign flip makes GetDimension and GetVector inverses: GetVector(50) is (-50, 0),
            // and GetDimension of that is 50 again.
            return -vector.x;
        }

        protected override Vector2 GetVector(float value)
        {
            return new Vector2(-value, 0);
        }

        protected override void Awake()
        {
            base.Awake();
            directionSign = 1;
            GridLayoutGroup layout = content.GetComponent<GridLayoutGroup>();
            // A grid on the content must use FixedRowCount; any other constraint is only logged.
            if (layout != null && layout.constraint != GridLayoutGroup.Constraint.FixedRowCount)
            {
                Debug.LogError("[LoopHorizontalScrollRect] unsupported GridLayoutGroup constraint");
            }
        }


        protected override bool UpdateItems(Bounds viewBounds, Bounds contentBounds)
        {
            bool changed = false;
            if (viewBounds.max.x > contentBounds.max.x)
            {
                float size = NewItemAtEnd();
                float totalSize = size;
                // Items are added until their total width covers the gap or an add returns 0,
                // meaning nothing more could be placed. With the view's right edge at 500, the
                // content's at 400 and items 110 wide, one item is added and the test 500 > 510
                // ends the loop.
                while (size > 0 && viewBounds.max.x > contentBounds.max.x + totalSize)
                {
                    size = NewItemAtEnd();
                    totalSize += size;
                }
                if (totalSize > 0) changed = true;
            }
            else if (viewBounds.max.x < contentBounds.max.x - threshold)
            {
                // Removal waits until the content overhangs the view by more than threshold.
                float size = DeleteItemAtEnd();
                float totalSize = size;
                while (size > 0 && viewBounds.max.x < contentBounds.max.x - threshold - totalSize)
                {
                    size = DeleteItemAtEnd();
                    totalSize += size;
                }
                if (totalSize > 0) changed = true;
            }

            if (viewBounds.min.x < contentBounds.min.x)
            {
                float size = NewItemAtStart();
                float totalSize = size;
                while (size > 0 && viewBounds.min.x < contentBounds.min.x - totalSize)
                {
                    size = NewItemAtStart();
                    totalSize += size;
                }
                if (totalSize > 0) changed = true;
            }
            else if (viewBounds.min.x > contentBounds.min.x + threshold)
            {
                var size = DeleteItemAtStart();
                float totalSize = size;
                while (size > 0 && viewBounds.min.x > contentBounds.min.x + threshold + totalSize)
                {
                    size = DeleteItemAtStart();
                    totalSize += size;
                }
                if (totalSize > 0) changed = true;
            }

            return changed;
        }
    }
}
