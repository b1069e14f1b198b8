/*
 * Runs the sign-up form as a three-page snapping scroll view (email, then password, then username)
 * and moves forward only when the current page validates. The last page calls SignUp from the base
 * class. The error overrides scroll back to the page holding the failing field before showing the
 * error. A progress indicator follows the current page.
 */
using System;

public class AuthSignUpMenuPage : AuthSignUpMenuBase<AuthSignUpMenuPage>
{
	private const int EmailPageIndex = 0;

	private const int PasswordPageIndex = 1;

	private const int UsernamePageIndex = 2;

	public TransformSnappingScrollView SnappingScrollView;

	public GenericProgressIndicator ProgressIndicator;

	protected override void Start()
	{
		base.Start();
		// Called once directly, with the scroll view as sender, to set the starting progress; the
		// page-change event keeps it in step after that.
		this.UpdateProgressBar(this.SnappingScrollView, EventArgs.Empty);
		this.SnappingScrollView.CurrentPageChanged += this.UpdateProgressBar;
	}

	private void UpdateProgressBar(object sender, EventArgs e)
	{
		TransformSnappingScrollView transformSnappingScrollView = (TransformSnappingScrollView)sender;
		// Pages are zero-based, so the second of three pages shows as 2 of 3.
		int newCompletedUnits = transformSnappingScrollView.CurrentPage + 1;
		this.ProgressIndicator.SetProgressXOfY(newCompletedUnits, transformSnappingScrollView.ItemCount);
	}

	public override void OnBackPressed()
	{
		if (this.SnappingScrollView.CurrentPage == 0)
		{
			base.OnBackPressed();
		}
		else
		{
			// Focus moves to the previous page's input before scrolling left: page 1 focuses the
			// email input, and page 2 the password input.
			this.ActivatePreviousInput();
			this.GoToPreviousPage();
		}
	}

	private void ActivatePreviousInput()
	{
		int currentPage = this.SnappingScrollView.CurrentPage;
		if (currentPage != 1)
		{
			if (currentPage == 2)
			{
				this.PasswordInput.SetFocus(true);
			}
		}
		else
		{
			this.EmailInput.SetFocus(true);
		}
	}

	private void GoToPreviousPage()
	{
		this.SnappingScrollView.OnLeftClicked();
	}

	private void GoToNextPage()
	{
		this.SnappingScrollView.OnRightClicked();
	}

	public void OnEmailEntered()
	{
		if (this.ValidateEmailInput())
		{
			this.GoToNextPage();
			this.PasswordInput.SetFocus(true);
		}
		else
		{
			this.EmailInput.SetFocus(true);
		}
	}

	public void OnPasswordEntered()
	{
		if (this.ValidatePasswordInput())
		{
			this.GoToNextPage();
			this.UsernameInput.SetFocus(true);
		}
		else
		{
			this.PasswordInput.SetFocus(true);
		}
	}

	public void OnUsernameEntered()
	{
		if (this.ValidateUsernameInput())
		{
			this.SignUp();
		}
		else
		{
			this.UsernameInput.SetFocus(true);
		}
	}

	protected override void ShowEmailError(string message)
	{
		this.SnappingScrollView.NavigateToPage(0, true);
		base.ShowEmailError(message);
	}

	protected override void ShowUsernameError(string message)
	{
		this.SnappingScrollView.NavigateToPage(2, true);
		base.ShowUsernameError(message);
	}
}
