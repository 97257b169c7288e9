/*
 * A ContentSizeFitter that widens horizontal sizing by the extra space of the sibling
 * LetterSpacing component, letterOffset times charCount. Min and preferred modes add that space to
 * the layout size. Unconstrained mode sizes to the parent width, less _unconstrainedMargin when
 * the spaced preferred size overflows the parent. Vertical layout is left to the base class.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI{
	[AddComponentMenu("Layout/Letter Spacing Content Size Fitter", 141)]
	[RequireComponent(typeof(RectTransform), typeof(LetterSpacing))]
	[ExecuteInEditMode]
	public class LetterSpacingContentSizeFitter : ContentSizeFitter {
		
		[SerializeField] float _unconstrainedMargin;
		RectTransform _rectTransform;
		LetterSpacing _spacing;
		
		RectTransform rectTransform {
			get {
				if (_rectTransform == null) {
					_rectTransform = GetComponent<RectTransform>();
				}
				
				return _rectTransform;
			}
		}
		
		RectTransform rectTransformParent {
			get {
				return rectTransform.parent as RectTransform;
			}
		}
		
		LetterSpacing letterSpacing {
			get {
				if (_spacing == null){
					_spacing = GetComponent<LetterSpacing>();
				}
				return _spacing;
			}
		}
	
		public override void SetLayoutHorizontal() {
			base.SetLayoutHorizontal();
			// Runs after the base sizing, so the spacing-adjusted width overwrites it; only axis 0
			// gets the extra space.
			HandleSelfFittingAlongAxis(0);
		}
	
		public override void SetLayoutVertical() {
			base.SetLayoutVertical();
		}
	
		void HandleSelfFittingAlongAxis(int axis) {
			
			FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);

			// Example: letterOffset 2 and charCount 10 add 20, so a preferred width of 100 becomes
			// 120.
			float offset = letterSpacing.letterOffset * letterSpacing.charCount;
			if (fitting == FitMode.MinSize) {
				
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetMinSize(_rectTransform, axis) + offset); 
				
			} else if (fitting == FitMode.PreferredSize) {
				
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(_rectTransform, axis) + offset);
				
			} else {
				//calculate the preferred size, include spacing
				float preferred = LayoutUtility.GetPreferredSize(rectTransform, axis) + offset;
				
				float margin = 0;
				//only set a margin if the preferred size is too big
				if (preferred > rectTransformParent.rect.width){
					margin = _unconstrainedMargin;
				}
				
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, rectTransformParent.rect.width - margin);
			}
			
		}
	}
}
