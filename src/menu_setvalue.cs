/*
 * Builds a vertical menu of Label "buttons" on a Panel, optionally followed by one text box, and
 * supports highlighting and mouse hit tests. Each entry sits in a slot at y = space + index *
 * (height + space). add_button, add_textbox and set_buttons_height place entries by this rule and
 * then call chek_menu_height, which grows the panel to fit its entries but never shrinks it.
 * Buttons are addressed by their index in LIST_buttons and reported to callers by Name.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace VIO
{
    class menu_setvalue
    {
        public Panel MENU;
        public List<Label> LIST_buttons;
        public TextBox TEXTBOX_value;

        Color BUTTONS_forecolor, BUTTONS_backcolor, BUTTONS_highlightcolor;
        int BUTTONS_height, BUTTONS_space;
        Font FONT;
        bool boo_textbox;

        #region 構造

        /// <summary>
        /// Defaults are a 40-pixel button height, a 3-pixel gap and 12-point bold Garamond. The
        /// panel starts at (0,0) with the given size, which chek_menu_height may later enlarge.
        /// </summary>
        public menu_setvalue(string name, int width, int height, Color backcolor, Color buttons_forecolor, Color buttons_backcolor, Color buttons_highlightcolor)
        {
            MENU = new Panel();
            MENU.Name = name;
            MENU.Width = width;
            MENU.Height = height;
            MENU.BackColor = backcolor;
            MENU.Location = new Point(0, 0);

            LIST_buttons = new List<Label>();

            BUTTONS_forecolor = buttons_forecolor;
            BUTTONS_backcolor = buttons_backcolor;
            BUTTONS_highlightcolor = buttons_highlightcolor;

            BUTTONS_height = 40;
            BUTTONS_space = 3;

            FONT = new Font("Garamond", 12, FontStyle.Bold);

            boo_textbox = false;
        }

        #endregion

        #region ボタン操作関数群

        /// <summary>
        /// メニューにボタンを追加する
        /// </summary>
        /// <param name="name">追加するボタンの名前</param>
        /// <param name="text">追加するボタンのテキスト</param>
        public void add_button(string name, string text)
        {
            LIST_buttons.Add(new Label());
            int id = LIST_buttons.Count - 1;

            LIST_buttons[id].Name = name;
            LIST_buttons[id].Text = text;
            LIST_buttons[id].Height = BUTTONS_height;
            LIST_buttons[id].ForeColor = BUTTONS_forecolor;
            LIST_buttons[id].BackColor = BUTTONS_backcolor;
            LIST_buttons[id].Font = FONT;
            LIST_buttons[id].TextAlign = ContentAlignment.MiddleCenter;

            LIST_buttons[id].Width = MENU.Width - BUTTONS_space * 2;
            // Places the new button in the slot after the existing ones; with the defaults, the
            // third button lands at Y = 3 + 2*43 = 89. Its width leaves a 3-pixel margin on each
            // side.
            LIST_buttons[id].Location = new Point(BUTTONS_space, BUTTONS_space + (LIST_buttons.Count - 1) * (BUTTONS_height + BUTTONS_space));

            MENU.Controls.Add(LIST_buttons[id]);

            chek_menu_height();
        }
        /// <summary>
        /// メニューに値欄を追加する
        /// </summary>
        /// <param name="text">追加する値欄の初期テキスト</param>
        public void add_textbox(string text)
        {
            TEXTBOX_value = new TextBox();

            TEXTBOX_value.Text = text;
            TEXTBOX_value.Height = BUTTONS_height;
            // The text box swaps the button colors, using the button background as its text color
            // and the button text color as its background.
            TEXTBOX_value.ForeColor = BUTTONS_backcolor;
            TEXTBOX_value.BackColor = BUTTONS_forecolor;
            TEXTBOX_value.Font = FONT;

            TEXTBOX_value.Width = MENU.Width - BUTTONS_space * 2;
            // Takes the slot after the buttons that exist at this moment.
            TEXTBOX_value.Location = new Point(BUTTONS_space, BUTTONS_space + LIST_buttons.Count * (BUTTONS_height + BUTTONS_space));

            MENU.Controls.Add(TEXTBOX_value);

            boo_textbox = true;

            chek_menu_height();
        }
        /// <summary>
        /// 指定のボタンをハイライトさせる
        /// </summary>
        /// <param name="id">指定のボタンのID</param>
        public void highlight_button(int id)
        {
            // An id outside the list highlights nothing and returns every button to the normal
            // background.
            for (int i = 0; i < LIST_buttons.Count; i++)
            {
                if (i == id)
                {
                    if (LIST_buttons[i].BackColor != BUTTONS_highlightcolor)
                    {
                        LIST_buttons[i].BackColor = BUTTONS_highlightcolor;
                    }

                    // Only the highlighted button is moved. A negative Y is reset to the top gap.
                    if (LIST_buttons[i].Location.Y < 0)
                    {
                        LIST_buttons[i].Location = new Point(LIST_buttons[i].Location.X, BUTTONS_space);
                    }
                    if (LIST_buttons[i].Location.Y + BUTTONS_height + BUTTONS_space > MENU.Height)    // 溢れてるとき
                    {
                        // When the button overflows the panel, Y becomes -(Y + height + space).
                        // For example, with a 100-pixel panel and defaults, a button at Y=89 gives
                        // 89+43 = 132 > 100, so it moves to -132.
                        LIST_buttons[i].Location = new Point(LIST_buttons[i].Location.X, -LIST_buttons[i].Location.Y - BUTTONS_height - BUTTONS_space);
                    }
                }
                else if (LIST_buttons[i].BackColor != BUTTONS_backcolor)
                {
                    LIST_buttons[i].BackColor = BUTTONS_backcolor;
                }
            }
        }
        /// <summary>
        /// どのボタンもハイライトさせないようにする
        /// </summary>
        public void no_highlight()
        {
            for (int i = 0; i < LIST_buttons.Count; i++)
            {
                if (LIST_buttons[i].BackColor != BUTTONS_backcolor)
                {
                    LIST_buttons[i].BackColor = BUTTONS_backcolor;
                }
            }
        }
        /// <summary>
        /// ボタンのフォントサイズを一括で設定する
        /// </summary>
        /// <param name="size">設定するフォントサイズ</param>
        public void set_buttons_fontsize(int size)
        {
            // Replaces the shared font and reapplies it to every button and to the text box if one
            // exists. Heights and positions stay unchanged.
            FONT = new Font("Garamond", size, FontStyle.Bold);

            for (int i = 0; i < LIST_buttons.Count; i++)
            {
                LIST_buttons[i].Font = FONT;
            }
            if (TEXTBOX_value != null)
            {
                TEXTBOX_value.Font = FONT;
            }
        }
        /// <summary>
        /// ボタンの高さを一括で設定する
        /// </summary>
        /// <param name="height">設定する高さ</param>
        public void set_buttons_height(int height)
        {
            BUTTONS_height = height;
            for (int i = 0; i < LIST_buttons.Count; i++)
            {
                LIST_buttons[i].Height = BUTTONS_height;
                // Recomputes every slot from the new height. The text box is moved into the slot
                // after the buttons but keeps its own height.
                LIST_buttons[i].Location = new Point(BUTTONS_space, BUTTONS_space + i * (BUTTONS_height + BUTTONS_space));
            }
            if (TEXTBOX_value != null)
            {
                TEXTBOX_value.Location = new Point(BUTTONS_space, BUTTONS_space + LIST_buttons.Count * (BUTTONS_height + BUTTONS_space));
            }

            chek_menu_height();
        }
        /// <summary>
        /// ID指定でボタンの名前を取得する
        /// </summary>
        /// <param name="id">ボタンのID</param>
        /// <returns></returns>
        public string get_button(int id)
        {
            // An id outside the list makes the List indexer throw ArgumentOutOfRangeException.
            return LIST_buttons[id].Name;
        }
        /// <summary>
        /// マウスがボタンを指していたらボタンの名前を取得する
        /// </summary>
        /// <param name="mouse_x">マウスのx座標</param>
        /// <param name="mouse_y">マウスのy座標</param>
        /// <returns></returns>
        public string get_button(int mouse_x, int mouse_y)
        {
            int id;
            bool flag;

            flag = false;
            for (id = 0; id < LIST_buttons.Count; id++)
            {
                int left_x, right_x, up_y, down_y;
                left_x = LIST_buttons[id].Location.X;
                right_x = left_x + LIST_buttons[id].Width;
                up_y = LIST_buttons[id].Location.Y;
                down_y = up_y + LIST_buttons[id].Height;
                // Uses strict comparisons, so points on a button's edge miss it. For example, a
                // button at (3,3) does not match x=3. The first button in list order that matches
                // wins, and null is returned when none matches.
                if (mouse_x > left_x && mouse_x < right_x && mouse_y > up_y && mouse_y < down_y)
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                return LIST_buttons[id].Name;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region その他便利関数群

        /// <summary>
        /// メニューサイズを、内部ボタンへ合わせて最適化する
        /// </summary>
        void chek_menu_height()
        {
            int height;
            if (boo_textbox)
            {
                // Counts the text box as one more slot. For example, two buttons plus a text box
                // with defaults need 3 + 3*43 = 132 pixels.
                height = BUTTONS_space + (LIST_buttons.Count + 1) * (BUTTONS_height + BUTTONS_space);
            }
            else
            {
                height = BUTTONS_space + LIST_buttons.Count * (BUTTONS_height + BUTTONS_space);
            }
            // Only grows the panel; an already taller panel keeps its height.
            if (height > MENU.Height)
            {
                MENU.Height = height;
            }            
        }

        #endregion
    }
}
