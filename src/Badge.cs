/*
 * Keeps a badge shown while any nested Show request is open. Each Controller counts its requests
 * and links to an optional parent controller. The first Show on a controller plays the Show
 * trigger on its attached Badge and forwards one Show to the parent. The matching last Hide plays
 * Hide and forwards one Hide upward. A Badge attaches itself to its controller when started or
 * enabled and detaches when disabled.
 */
using UnityEngine;

public sealed class Badge : MonoBehaviour
{
	public sealed class Controller
	{
		readonly Controller parent;
		Badge _badge;
		int children;

		public bool transparent;

		public Controller(Controller parent, bool show = false)
		{
			this.parent = parent;
			if(show) Show();
		}

		public Badge badge
		{
			set
			{
				_badge = value;
				// A badge attached while the count is above zero is shown at once, so re-enabling
				// it restores the visible state.
				if(children > 0 && _badge != null)
				{
					_badge.Show();
				}
			}
		}

		public void Show()
		{
			// Only the step from zero to one reaches the badge and the parent; three Shows need
			// three Hides before the badge hides.
			if(children++ > 0) return;
			if(_badge != null && !transparent)
			{
				_badge.Show();
			}

			if(parent != null) parent.Show();
		}

		public void Hide()
		{
			// Extra Hide calls at zero are ignored, so the count never goes negative.
			if(children == 0) return;

			if(--children > 0) return;
			if(_badge != null)
			{
				_badge.Hide();
			}

			if(parent != null) parent.Hide();
		}

        /// <summary>
        /// Hides the badge but leaves the count and the parent untouched.
        /// </summary>
        public void Reset()
        {
            if (_badge != null)
            {
                _badge.Hide();
            }
        }


		public bool shown
		{
			get { return children != 0; }
		}
	}
	public Animator animator;
	public bool transparent;

	public Controller controller { get; set; }

	void Start()
	{
		if(controller != null) controller.badge = this;
	}

	void OnEnable()
	{
		if(controller != null) controller.badge = this;
	}

	void OnDisable()
	{
		if(controller != null) controller.badge = null;
	}

	void Show()
	{
		if(!transparent)
		{
			animator.ResetTrigger("Hide");
			animator.SetTrigger("Show");
		}
	}

	void Hide()
	{
		animator.ResetTrigger("Show");
		animator.SetTrigger("Hide");
	}
}
