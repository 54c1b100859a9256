/*
 * Gives a Button press feedback: pointer down shrinks _scaleTransform by DescaleAmount and/or
 * darkens the listed graphics to 75 %, and pointer up undoes both. _isModified pairs each down
 * with one up, so effects are never applied twice. Both handlers act only while the button is
 * interactable.
 */
using System.Collections.Generic;
using Selbevex.Scripts.Utilities;
using Dranolio.PanLog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Logger = Dranolio.PanLog.PanLog;

namespace Selbevex.Scripts.Views
{
	[RequireComponent(typeof(Button))]
	public class ComplexButtonBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public float DescaleAmount;
		[SerializeField] private Transform _scaleTransform;
		[SerializeField] private Image _upperBorder;
		[SerializeField] private List<MaskableGraphic> _buttonComponents = new List<MaskableGraphic>();

		public Color UpperBorderColor
		{
			get => _upperBorder.color;
			set => _upperBorder.color = value;
		}
		public bool DeScaleActive;
		public bool ColorTintActive;

		private Logger _log = new Logger(nameof(ComplexButtonBehaviour), DebugLevels.Debug);
		
        protected float _multiplier;
		protected Button _button;
		private Button Button
		{
			get
			{
				if (_button == null)
				{
					_button = GetComponent<Button>();
				}

				return _button;
			}
		}
		
		protected Vector3 _originalScale;
		protected bool _isModified;

		private void Start()
		{
			// The resting scale is captured once in Start, and ScaleToTarget and ScaleToOriginal
			// both work from it. For example, DescaleAmount 0.9 on scale 1 gives 0.9.
			_originalScale = _scaleTransform.localScale;
		}
		
		protected virtual void OnEnable()
		{
			// Passing null undoes a press that was still applied when the object was disabled; the
			// argument is never read.
			OnPointerUp(null);
			ForceRebuildLayoutImmediate();
		}

		public void ForceRebuildLayoutImmediate()
		{
			LayoutHelper.ForceRebuildLayoutImmediate(transform, true);
		}
		
		public void OnPointerDown(PointerEventData eventData)
		{
			if (Button.interactable && !_isModified)
			{
				if (DeScaleActive)
				{
					ScaleToTarget();
				}

				if (ColorTintActive)
				{
					DarkenColors();
				}

				_isModified = true;
			}
		}
		
		public void OnPointerUp(PointerEventData eventData)
		{
			if (Button.interactable && _isModified)
			{
				if (DeScaleActive)
				{
					ScaleToOriginal();
				}

				if (ColorTintActive)
				{
					BrightenColors();
				}

				_isModified = false;
			}
		}

		protected void ScaleToTarget()
		{
			_scaleTransform.localScale = _originalScale * DescaleAmount;
		 }
        
		protected void ScaleToOriginal()
		{
			_scaleTransform.localScale = _originalScale;
		}

		protected void DarkenColors()
		{
            // Colours are changed in place, so restoring relies on BrightenColors multiplying by
            // the exact inverse. For example, red 0.8 becomes 0.6, and 0.6 × 1/0.75 gives 0.8
            // again. Alpha is left untouched.
            _multiplier = 0.75f;

			if (_buttonComponents == null)
			{
				return;
			}
			
			foreach (MaskableGraphic component in _buttonComponents)
			{
				// Destroyed or unassigned entries are skipped rather than stopping the loop.
				if (component == null)
				{
					continue;
				}
				
				Color color = component.color;
				Color multiplied = new Color(color.r * _multiplier, color.g * _multiplier, color.b * _multiplier, color.a); 
				component.color = multiplied;
			}
		}

		protected void BrightenColors()
		{
			_multiplier = 1f / 0.75f;

			if (_buttonComponents == null)
			{
				return;
			}
            
			foreach (MaskableGraphic component in _buttonComponents)
			{
				if (component == null)
				{
					continue;
				}
				
				Color color = component.color;
				Color multiplied = new Color(color.r * _multiplier, color.g * _multiplier, color.b * _multiplier, color.a); 
				component.color = multiplied;
			}
		}
	}
}
