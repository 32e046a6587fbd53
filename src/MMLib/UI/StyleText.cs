/*
 * Applies named size and colour presets to a Unity UI Text and can load its text from a
 * localization key. UpdateSize reads a static table of font sizes, while UpdateColor fills a
 * shared static colour table on first use, parses its hex strings into the text colour, and adds,
 * updates or removes an Outline component. On each enable, a label marked static reloads its text
 * when the current language differs from the one it last loaded. Both update methods record the
 * style they applied in private fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
namespace MMLib.UI 
{
    public class StyleText : Text
    {
        #region StyleText
        /// <summary>
        /// Every value here has an entry added in Init, so the lookup in UpdateColor finds each
        /// one. Unity serializes the selected value as its integer, so reordering or inserting
        /// members changes what saved labels show.
        /// </summary>
        public enum ColorStyle
        {
            褐色,
            白底褐色边框,
            白底黑色边框,
            白色,
            正文_绿色,
            正文_橙色,
            正文_灰色,
            红色,
            黄底黑色边框,
            黄褐色,
            蓝色,
            白底黄色边框,
            白底蓝色边框,
            白底绿色边框,
            白底粉色边框,
            白底紫色边框,
            白底深褐色边框,
            黄底深褐色边框,
            绿底深黑色边框,
        }
		
		/// <summary>
		/// Each member maps to a font size in m_SizeDic; a new member needs an entry there or
		/// UpdateSize throws KeyNotFoundException.
		/// </summary>
		public enum SizeStyle
		{
			按钮_1,
			按钮_2,
			按钮_3,
			按钮_4,
			标题_1,
			标题_2,
			文本_1,
			文本_2,
			文本_3,
			标注,
			特大按钮,
			大展示,
			文本_4,
		}

		// static
		protected static bool m_Init = false;
		/// <summary>
		/// Shared by all instances and filled when the type loads, so UpdateSize needs no Init
		/// call.
		/// </summary>
		protected static Dictionary<SizeStyle, int> m_SizeDic = new Dictionary<SizeStyle, int>()
		{
			{ SizeStyle.按钮_1, 32 },
			{ SizeStyle.按钮_2, 26 },
			{ SizeStyle.按钮_3, 24 },
			{ SizeStyle.按钮_4, 20 },
			{ SizeStyle.文本_1, 26 },
			{ SizeStyle.文本_2, 24 },
			{ SizeStyle.文本_3, 22 },
			{ SizeStyle.文本_4, 20 },
			{ SizeStyle.标注, 18 },
			{ SizeStyle.标题_1, 32 },
			{ SizeStyle.标题_2, 24 },
			{ SizeStyle.特大按钮, 40 },
			{ SizeStyle.大展示, 48 },
		};
		/// <summary>
		/// Empty until the first Init call; shared by every instance and filled once under the
		/// m_Init flag.
		/// </summary>
		protected static Dictionary<ColorStyle, ColorData> m_ColorDic = new Dictionary<ColorStyle, ColorData>();
		
        [SerializeField]
        protected SizeStyle m_SizeStyle;
        [SerializeField]
        protected ColorStyle m_ColorStyle;
        [SerializeField]
        public bool m_StaticLabel = false;
        [SerializeField]
        public bool m_IsPreText = false;
        [SerializeField]
        public string m_UniqueKey;


        public SizeStyle FontSizeStyle
        {
            get
            {
                return m_SizeStyle;
            }
        }
        public ColorStyle FontColorStyle
        {
            get
            {
                return m_ColorStyle;
            }
            set
            {
                m_ColorStyle = value;
            }
        }

        #region init
        /// <summary>
        /// Guarded by the static flag so the Add calls run once per domain; a second run would
        /// throw on duplicate keys.
        /// </summary>
        protected void Init()
        {
            if (!m_Init)
            {
                m_ColorDic.Add(ColorStyle.红色, new ColorData() { Color = "ff1d18" });
                m_ColorDic.Add(ColorStyle.正文_橙色, new ColorData() { Color = "ff9224" });
                m_ColorDic.Add(ColorStyle.正文_灰色, new ColorData() { Color = "a2a2a2" });
                m_ColorDic.Add(ColorStyle.正文_绿色, new ColorData() { Color = "32ae0c" });
                m_ColorDic.Add(ColorStyle.白底褐色边框, new ColorData() { Color = "ffffff", OutlineColor = "574c45" });
                m_ColorDic.Add(ColorStyle.白底黑色边框, new ColorData() { Color = "ffffff", OutlineColor = "000000" });
                m_ColorDic.Add(ColorStyle.白色, new ColorData() { Color = "ffffff" });
                m_ColorDic.Add(ColorStyle.褐色, new ColorData() { Color = "3f3530" });
                m_ColorDic.Add(ColorStyle.黄底黑色边框, new ColorData() { Color = "ffd237", OutlineColor = "000000" });
                m_ColorDic.Add(ColorStyle.黄褐色, new ColorData() { Color = "8b5a48" });
                m_ColorDic.Add(ColorStyle.蓝色, new ColorData() { Color = "33b9e0" });
                m_ColorDic.Add(ColorStyle.白底黄色边框, new ColorData() { Color = "ffffff", OutlineColor = "de981e" });
                m_ColorDic.Add(ColorStyle.白底蓝色边框, new ColorData() { Color = "ffffff", OutlineColor = "2c70b0" });
                m_ColorDic.Add(ColorStyle.白底绿色边框, new ColorData() { Color = "ffffff", OutlineColor = "266372" });
                m_ColorDic.Add(ColorStyle.白底粉色边框, new ColorData() { Color = "ffffff", OutlineColor = "9d4459" });
                m_ColorDic.Add(ColorStyle.白底紫色边框, new ColorData() { Color = "ffffff", OutlineColor = "5047a2" });
                m_ColorDic.Add(ColorStyle.白底深褐色边框, new ColorData() { Color = "ffffff", OutlineColor = "854d2b" });
                m_ColorDic.Add(ColorStyle.黄底深褐色边框, new ColorData() { Color = "fff5db", OutlineColor = "68423c" });
                m_ColorDic.Add(ColorStyle.绿底深黑色边框, new ColorData() { Color = "91e538", OutlineColor = "102311" });

                m_Init = true;
            }
        }

        #endregion

        #region monobehaviour

		#region 系统回调
        private void Awake()
        {
            // Wrap horizontally but let text run past the bottom, so long lines break rather than
            // being clipped.
            horizontalOverflow = HorizontalWrapMode.Wrap;
            verticalOverflow = VerticalWrapMode.Overflow;
        }
        private void OnEnable()
        {
            base.OnEnable();
            RefreshText();
        }
        #endregion

		#endregion

		#region private
        // Null until the first load, so a label first enabled under any language loads its text.
        Language? _lastLanguage;

        private void RefreshText()
        {
            // Reloads only for static labels whose key is not the empty string and only when the
            // language changed, so repeated enables under one language skip the lookup.
            if (m_StaticLabel && MMSingleton<LocalizationHelper>.Instance.CurLanguage != _lastLanguage && m_UniqueKey != string.Empty)
            {
                text = LocalizationHelper.FormatString(m_UniqueKey);
                // Recorded after the text is set, so the next enable under the same language does
                // nothing.
                _lastLanguage = MMSingleton<LocalizationHelper>.Instance.CurLanguage;
            }
        }
        #endregion

		#region public
		/// <summary>
		/// 更新颜色
		/// </summary>
		public void UpdateColor() {
			Init();
            var data = m_ColorDic[m_ColorStyle];
			// Each pair of hex digits becomes one channel; for "ff1d18", r = 0xff = 255, g = 0x1d
			// = 29, b = 0x18 = 24. A pair that fails to parse leaves that channel at 0.
			if (data.Color.Length >= 6) {
				byte r = 0;
				byte g = 0;
				byte b = 0;
				byte.TryParse(data.Color.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out r);
				byte.TryParse(data.Color.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out g);
				byte.TryParse(data.Color.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out b);
				// Alpha is always 255, so presets cannot make the text transparent.
				color = new Color32(r, g, b, 255);
			}
			// Only presets that set OutlineColor get an outline; the rest remove any Outline
			// already on the object.
			if (!string.IsNullOrEmpty(data.OutlineColor) && data.OutlineColor.Length >= 6) {
				byte r = 0;
				byte g = 0;
				byte b = 0;
				byte.TryParse(data.OutlineColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out r);
				byte.TryParse(data.OutlineColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out g);
				byte.TryParse(data.OutlineColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out b);
				var outlineCmp = GetComponent<Outline>();
				if (outlineCmp == null) {
					// Reuses an existing Outline so repeated calls don't stack several effects.
					outlineCmp = gameObject.AddComponent<Outline>();
				}
				outlineCmp.effectColor = new Color32(r, g, b, 255);
			} else {
				var outlineCmp = GetComponent<Outline>();
				if (outlineCmp != null) {
					// DestroyImmediate removes the component at once rather than at the end of the
					// frame, which also works in the editor outside play mode.
					GameObject.DestroyImmediate(outlineCmp);
				}
			}

			// Records the colour preset that was applied.
			_lastColorStyle = m_ColorStyle;
		}
		/// <summary>
		/// 更新大小
		/// </summary>
		public void UpdateSize() {
			// Throws KeyNotFoundException if m_SizeStyle has no entry in m_SizeDic.
			fontSize = m_SizeDic[m_SizeStyle];
			_lastSizeStyle = m_SizeStyle;
		}
		
		#endregion

		#region 其他
        SizeStyle _lastSizeStyle;
        ColorStyle _lastColorStyle;
        string _originText;
        /// <summary>
        /// Colours are six hex digits, red then green then blue; a null or short OutlineColor means
        /// no outline.
        /// </summary>
        public class ColorData
        {
            public string Color;
            public string OutlineColor;
        }

		#endregion
    }
    #endregion 
}
