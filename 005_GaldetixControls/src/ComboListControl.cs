/*
 * Drop-down list that pairs each display name with a data value, plus a caption label and a
 * request button. The combo box holds only the names, in the same order as the private list, so
 * the combo's SelectedIndex also indexes the list for SelectedValue and SelectedName. SetContent
 * and ClearContent clear both together so the two stay aligned. The two events are passed straight
 * through to the inner button and combo box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galdetix.Controls
{
	[DefaultEvent("RequestButtonClick")]
	public partial class ComboListControl : UserControl
	{
		/// <summary>
		/// Entry i pairs with combo item i; duplicate names are kept as separate entries.
		/// </summary>
		private List<KeyValuePair<string, object>> data;

		public ComboListControl()
		{
			this.InitializeComponent();
			this.data = new List<KeyValuePair<string, object>>();
		}

		/// <summary>
		/// 设置ComboBox的列表项
		/// </summary>
		/// <typeparam name="T">内容项的数据类型</typeparam>
		/// <param name="dictionary">内容项与本地化的名称组成的Dictionary</param>
		public void SetContent<T>(IEnumerable<KeyValuePair<string, T>> dictionary)
		{
			// Both are cleared first, so null input leaves the control empty and the selection
			// then reads null.
			this.data.Clear();
			this.itemListComboBox.Items.Clear();
			if (dictionary == null)
				return;
			foreach (var item in dictionary)
				this.data.Add(new KeyValuePair<string, object>(item.Key, item.Value));
			foreach (var pair in this.data)
				this.itemListComboBox.Items.Add(pair.Key);
			// Selecting the first item raises SelectedItemChanged for handlers that are already
			// attached.
			if(this.itemListComboBox.Items.Count != 0)
				this.itemListComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// 清除显示的内容
		/// </summary>
		public void ClearContent()
		{
			this.data.Clear();
			this.itemListComboBox.Items.Clear();
		}

		/// <summary>
		/// 列表对象的名称.
		/// </summary>
		[Localizable(true)]
		public string ItemName
		{
			get { return this.itemNameLabel.Text; }
			set {
				this.itemNameLabel.Text = value;
				// The label sizes itself to its text, so the splitter follows it; e.g. width 35
				// with margins 3 and 3 gives 41.
				this.splitContainer.SplitterDistance = this.itemNameLabel.Width + this.itemNameLabel.Margin.Left + this.itemNameLabel.Margin.Right;
			}
		}

		/// <summary>
		/// 对象请求按钮的标题
		/// </summary>
		[Localizable(true)]
		public string RequestLabel
		{
			get { return this.requestButton.Text; }
			set { this.requestButton.Text = value; }
		}

		/// <summary>
		/// 获取当前选择的数据值
		/// </summary>
		public object SelectedValue
		{
			get
			{
				if (this.data == null || this.data.Count == 0)
					return null;
				// Relies on the combo order matching data, since the combo index is used directly
				// as the list index.
				return this.data[this.itemListComboBox.SelectedIndex].Value;
			}
		}

		/// <summary>
		/// 获取当前选择的数据名称
		/// </summary>
		public string SelectedName
		{
			get
			{
				if (this.data == null || this.data.Count == 0)
					return null;
				return this.data[this.itemListComboBox.SelectedIndex].Key;
			}
		}

		/// <summary>
		/// 在ComboBox中选中指定名称的Item.若指定名称不存在，则不会改变当前的状态.
		/// </summary>
		/// <param name="name"></param>
		public void Select(string name)
		{
			if (this.data == null)
				return;
			// Ordinal name comparison; with duplicate names the first match wins, and setting the
			// index raises SelectedItemChanged.
			for (int i = 0; i < this.data.Count; ++i)
				if (string.Equals(this.data[i].Key, name))
				{
					this.itemListComboBox.SelectedIndex = i;
					return;
				}
		}

		/// <summary>
		/// 在ComboBox中选中指定名称/数据的Item.若指定名称/数据不存在，则不会改变当前的状态.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="item"></param>
		public void Select<T>(KeyValuePair<string, T> item)
		{
			if (this.data == null)
				return;
			// Both the name and, through object.Equals, the value must match, which tells
			// duplicate names apart.
			for (int i = 0; i < this.data.Count; ++i)
				if (string.Equals(this.data[i].Key, item.Key))
					if (object.Equals(this.data[i].Value, item.Value))
					{
						this.itemListComboBox.SelectedIndex = i;
						return;
					}
		}

		/// <summary>
		/// 对象的请求按钮的响应事件
		/// </summary>
		public event EventHandler RequestButtonClick
		{
			// Handlers are attached to the inner controls, so the sender they receive is the inner
			// control, not this one.
			add { this.requestButton.Click += value; }
			remove { this.requestButton.Click -= value; }
		}

		/// <summary>
		/// ComboBox的SelectedIndexChanged事件.
		/// </summary>
		public event EventHandler SelectedItemChanged
		{
			add { this.itemListComboBox.SelectedIndexChanged += value; }
			remove { this.itemListComboBox.SelectedIndexChanged -= value; }
		}
	}
}
