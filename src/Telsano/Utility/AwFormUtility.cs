/*
 * Static helpers for Windows Forms: restore and focus a form, close all MDI children or owned
 * forms, and find or count such forms by Form.Name, optionally also by Tag. The Get methods use
 * two passes: the matching Count method sizes the result array exactly, then a second loop over
 * the same collection fills it in order. Matching compares Name with case-sensitive string
 * equality, not by the form's type, and compares Tag with object.Equals, so two null tags match
 * and boxed values compare by value.
 */
using System.Windows.Forms;

namespace Telsano.Utility
{
	/// <summary>
	/// System.Windows.Forms.Formに関するユーティリティ機能を提供します。
	/// </summary>
	public class AwFormUtility
	{
		/// <summary>
		/// The private constructor means the class is used only through its static members.
		/// </summary>
		private AwFormUtility()
		{
		}

		/// <summary>
		/// 対象のフォームが最小化している場合は、呼び出し前の状態へ戻し、フォーカスを移動します。
		/// </summary>
		public static void ActivateWithStateNormal(Form target)
		{
			// これだけだときちんとアクティブにならないパターンがあるので、念のため。
			target.Activate();	

			// Only a minimized form is restored; a maximized form stays maximized.
			if (target.WindowState == FormWindowState.Minimized)
			{
				target.WindowState = FormWindowState.Normal;
			}
		}

		/// <summary>
		/// 指定したMDIの子ウィンドウをすべて閉じます。
		/// </summary>
		/// <param name="mdiContainer">対象とするMDI親ウィンドウ</param>
		/// <returns>true: すべての子ウィンドウを閉じた, false: 閉じなかった</returns>
		public static bool CloseMdiChildren(Form mdiContainer)
		{
			bool allChildrenWasClosed = false;

			// MdiChildren returns a fresh array, so closing forms while iterating does not disturb
			// the loop.
			foreach (Form form in mdiContainer.MdiChildren)
			{
				form.Close();
			}

			// A child whose closing is cancelled, for example by its FormClosing handler, stays in
			// the collection and makes the result false; an empty container returns true.
			if (mdiContainer.MdiChildren.Length == 0)
				allChildrenWasClosed = true;

			return allChildrenWasClosed;
		}

		/// <summary>
		/// 指定したウィンドウの生成フォームをすべて閉じます。
		/// </summary>
		/// <param name="owner">対象とする親ウィンドウ</param>
		/// <returns>true: すべての子ウィンドウを閉じた, false: 閉じなかった</returns>
		public static bool CloseOwnedForms(Form owner)
		{
			bool allChildrenWasClosed = false;

			// OwnedForms also returns a fresh array, so closing forms while iterating does not
			// disturb the loop.
			foreach (Form form in owner.OwnedForms)
			{
				form.Close();
			}

			// A form that refuses to close stays owned and makes the result false.
			if (owner.OwnedForms.Length == 0)
				allChildrenWasClosed = true;

			return allChildrenWasClosed;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名を持つMDIの子ウィンドウを抽出します
		/// </summary>
		/// <param name="mdiContainer">対象とするMDI親ウィンドウ</param>
		/// <param name="targetName">探すフォームクラス</param>
		public static Form[] GetTargetMdiChildren(Form mdiContainer, string targetName)
		{
			Form[] children = null;

			// For example, three children named "Editor" give targetLength 3 and an array of three
			// filled in MdiChildren order; no match gives null, not an empty array.
			int targetLength = GetTargetMdiChildrenCount(mdiContainer, targetName);
			if (0 < targetLength)
				children = new Form[targetLength];
			else
				return null;

			int index = 0;
			foreach (Form form in mdiContainer.MdiChildren)
			{
				if (form.Name == targetName)
				{
					children[index] = form;
					index++;
				}
			}

			return children;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名、Tag値を持つMDIの子ウィンドウを抽出します
		/// </summary>
		/// <param name="mdiContainer">対象とするMDI親ウィンドウ</param>
		/// <param name="targetName">抽出するフォームクラス名</param>
		/// <param name="targetTag">識別用Tag値</param>
		public static Form[] GetTargetMdiChildren(Form mdiContainer, string targetName, object targetTag)
		{
			Form[] children = null;

			// A boxed 5 on both sides matches through object.Equals, while a null targetTag
			// matches only children whose Tag is null.
			int targetLength = GetTargetMdiChildrenCount(mdiContainer, targetName, targetTag);
			if (0 < targetLength)
				children = new Form[targetLength];
			else
				return null;

			int index = 0;
			foreach (Form form in mdiContainer.MdiChildren)
			{
				if (form.Name == targetName &&
					object.Equals(form.Tag, targetTag))
				{
					children[index] = form;
					index++;
				}
			}

			return children;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名をもつMDIの子ウィンドウの数を数えます。
		/// </summary>
		/// <param name="mdiContainer">対象とするMDI親ウィンドウ</param>
		/// <param name="targetName">探すフォームクラス</param>
		public static int GetTargetMdiChildrenCount(Form mdiContainer, string targetName)
		{
			int count = 0;

			foreach (Form form in mdiContainer.MdiChildren)
			{
				// The comparison is ordinal and case-sensitive, so "editor" does not match
				// "Editor".
				if (form.Name == targetName)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名、Tag値をもつMDIの子ウィンドウの数を数えます。
		/// </summary>
		/// <param name="mdiContainer">対象とするMDI親ウィンドウ</param>
		/// <param name="targetName">探すフォームクラス</param>
		/// <param name="targetTag">探すフォームのTag値</param>
		public static int GetTargetMdiChildrenCount(Form mdiContainer, string targetName, object targetTag)
		{
			int count = 0;

			foreach (Form form in mdiContainer.MdiChildren)
			{
				if (form.Name == targetName &&
					object.Equals(form.Tag, targetTag))
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名を持つ生成フォームを抽出します
		/// </summary>
		/// <param name="owner">対象とする親ウィンドウ</param>
		/// <param name="targetName">探すフォームクラス</param>
		public static Form[] GetTargetOwnedForms(Form owner, string targetName)
		{
			Form[] children = null;

			// Returns null when no owned form matches; otherwise the array length equals the
			// count.
			int targetLength = GetTargetOwnedFormsCount(owner, targetName);
			if (0 < targetLength)
				children = new Form[targetLength];
			else
				return null;

			int index = 0;
			foreach (Form form in owner.OwnedForms)
			{
				if (form.Name == targetName)
				{
					children[index] = form;
					index++;
				}
			}

			return children;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名、Tag値を持つ生成フォームを抽出します。
		/// </summary>
		/// <param name="owner">対象とする親ウィンドウ</param>
		/// <param name="targetName">探すフォームクラス</param>
		/// <param name="targetTag">探すフォームのTag値</param>
		public static Form[] GetTargetOwnedForms(Form owner, string targetName, object targetTag)
		{
			Form[] children = null;

			// Both the name and the Tag must match for a form to be counted and collected.
			int targetLength = GetTargetOwnedFormsCount(owner, targetName, targetTag);
			if (0 < targetLength)
				children = new Form[targetLength];
			else
				return null;

			int index = 0;
			foreach (Form form in owner.OwnedForms)
			{
				if (form.Name == targetName &&
					object.Equals(form.Tag, targetTag))
				{
					children[index] = form;
					index++;
				}
			}

			return children;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名をもつ生成フォームの数を数えます。
		/// </summary>
		/// <param name="owner">対象とする親ウィンドウ</param>
		/// <param name="targetName">探すフォームクラス</param>
		public static int GetTargetOwnedFormsCount(Form owner, string targetName)
		{
			int count = 0;

			foreach (Form form in owner.OwnedForms)
			{
				// Counts owned forms by name only; Tag is ignored in this overload.
				if (form.Name == targetName)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// 指定したフォームと同じクラス名、Tag値をもつ生成フォームの数を数えます。
		/// </summary>
		/// <param name="owner">対象とする親ウィンドウ</param>
		/// <param name="targetName">探すフォームクラス</param>
		/// <param name="targetTag">探すフォームのTag値</param>
		public static int GetTargetOwnedFormsCount(Form owner, string targetName, object targetTag)
		{
			int count = 0;

			foreach (Form form in owner.OwnedForms)
			{
				if (form.Name == targetName &&
					object.Equals(form.Tag, targetTag))
				{
					count++;
				}
			}

			return count;
		}
	}
}
