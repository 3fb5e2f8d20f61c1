/*
 * Animates a GridLength, such as a grid row height, by linearly interpolating between its From and
 * To values. The From, To and UnitType dependency properties are registered in the static
 * constructor. Each frame, GetCurrentValue builds a GridLength from the clock's progress. The
 * window uses it to shrink its content row back after an expanded view.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace UniversalInstaller.View
{
    public class GridLengthAnimation : AnimationTimeline
    {
        /// <summary>
        /// The readonly DependencyProperty fields below are assigned only here, so they are set
        /// before any instance reads them.
        /// </summary>
        static GridLengthAnimation()
        {
            FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
            ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));
            UnitTypeProperty = DependencyProperty.Register("UnitType", typeof(GridUnitType), typeof(GridLengthAnimation));
        }

        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        public GridLength From
        {
            get
            {
                return (GridLength)GetValue(FromProperty);
            }
            set
            {
                SetValue(FromProperty, value);
            }
        }

        public GridLength To
        {
            get
            {
                return (GridLength)GetValue(ToProperty);
            }
            set
            {
                SetValue(ToProperty, value);
            }
        }

        public GridUnitType UnitType
        {
            get
            {
                return (GridUnitType)GetValue(UnitTypeProperty);
            }
            set
            {
                SetValue(UnitTypeProperty, value);
            }
        }

        /// <summary>
        /// Only the numeric Value of From and To is used, together with UnitType; the default
        /// origin and destination are ignored, so From and To must both be set. Both branches
        /// compute from + progress × (to − from). Example: From 355, To 300 and progress 0.4 give
        /// 0.6 × 55 + 300 = 333.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double from = ((GridLength)GetValue(GridLengthAnimation.FromProperty)).Value;
            double to = ((GridLength)GetValue(GridLengthAnimation.ToProperty)).Value;
            GridUnitType unitType = (GridUnitType)GetValue(GridLengthAnimation.UnitTypeProperty);

            if (from > to)
            {
                return new GridLength((1 - animationClock.CurrentProgress.Value) * (from - to) + to, unitType);
            }
            else
            {
                return new GridLength((animationClock.CurrentProgress.Value) * (to - from) + from, unitType);
            }
        }

        /// <summary>
        /// Freezable cloning and freezing create copies through this override.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public static readonly DependencyProperty FromProperty;
        public static readonly DependencyProperty ToProperty;
        public static readonly DependencyProperty UnitTypeProperty;
    }
}
