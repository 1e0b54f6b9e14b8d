/*
 * Static UI helpers. Font bytes are copied into unmanaged memory and added to one process-wide
 * private font collection, where fonts are later found by family name. BuildMenu turns the actions
 * for the first selected node into menu items, grouping them by extra text into submenus and
 * handling separators; each item's click runs its command through ClickHandler. FindReader gets
 * the direct reader for a node's database.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using BDConfigTepl;
using Logging;
using PlatformTools.ext;
using ReaderTepl;
using ReaderTepl.Analytics;
using ReaderTepl.ViibratAnalysis;
using ReportGenetrator;

static partial class FontHelper
    {
        static private readonly PrivateFontCollection privateFonts = new PrivateFontCollection();

        /// <summary>
        /// The unmanaged copy stays while the collection holds the font and is freed when adding
        /// fails; any failure to add the font gives false instead of throwing.
        /// </summary>
        static public bool RegisterFont(byte[] fontData)
        {
            // A null array throws here, before any memory is allocated.
            int length = fontData.Length;
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(length);
            try
            {
                System.Runtime.InteropServices.Marshal.Copy(fontData, 0, buffer, length);
                try
                {
                    privateFonts.AddMemoryFont(buffer, length);
                    // Zeroing the pointer makes the finally block free nothing once the collection
                    // holds the font.
                    buffer = IntPtr.Zero;
                    return true;
                }
                catch
                {
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(buffer);
            }
            return false;
        }
        static public Font FindFont(string name, float size, FontStyle style)
        {
      	    foreach (FontFamily fontFamily in privateFonts.Families)
            {
                // Both names are lowercased, so "Title" matches "title"; the first match wins, and
                // each call creates a new Font.
                if (fontFamily.Name.ToLower().Equals(name.ToLower()))
                {
                    return new Font(fontFamily, size, style);
                }
            }
            return null;
        }


        static public bool BuildMenu(ToolStripItemCollection items, ViewContext context, NodeConfig[] nodes, bool addSeparators, int index, bool trailingSeparator) 
        {
      	    if (nodes.Length < 1)
        		throw new ArgumentException(Ks.s709221c8a095745a0761dd6b);
      	    if (index < 0)
        		throw new ArgumentOutOfRangeException(Ks.s67600631e46011937be78b39);

      	    ToolStripItemCollection target;
      	    int groupIndex; 
      	    Dictionary<string, ToolStripMenuItem> groups = new Dictionary<string, ToolStripMenuItem>();

      	    string groupText; 
      	    // Ungrouped items go into items at index, which advances after each insert so they
      	    // keep their order; grouped items are appended to their submenu, whose header is
      	    // inserted once, at the position of its first command.
      	    foreach (ConfigNodeBase command in NodeActionFactory.BuildActionItems(nodes[0].typ, nodes)) 
            {
                ToolStripMenuItem item = new ToolStripMenuItem(command.GetTitle(), command.GetImage()) 
                {
      			    ToolTipText = command.GetDescription()
      		    };
      	  	    command.RunWith(context, nodes);
      		    ClickHandler handler = new ClickHandler { command = command };
      		    item.Click += handler.OnClick;
      		    target = items;
                groupText = command.GetExtraText() == null ? string.Empty : command.GetExtraText().Trim();

                if (groupText.Length > 0) 
                {
      			    ToolStripMenuItem groupItem;
      			    if (!groups.TryGetValue(groupText, out groupItem)) 
            		{
      				    groupItem = new ToolStripMenuItem(groupText, command.GetImage());
      				    groups.Add(groupText, groupItem);
      					target.Insert(index++, groupItem);
      			    }
      				target = groupItem.DropDownItems;
      		    }
      		    if (target == items)
                    target.Insert(index++, item); else
                    target.Add(item);
      		    // A modified command gets a separator after it when addSeparators is set.
      		    if (addSeparators && command.GetModified()) 
            	{
      				if (target == items)
                        target.Insert(index++, new ToolStripSeparator()); else
                        target.Add(new ToolStripSeparator());
      			}
      	    }
      	    // Each group is tidied: a trailing separator moves out to just after the header, and
      	    // when lastIndex is 0 the header is replaced by its only item.
      	    foreach (string key in groups.Keys)
            {
                ToolStripMenuItem toolStripMenuItem = groups[key];
                target = toolStripMenuItem.DropDownItems;
                groupIndex = items.IndexOf(toolStripMenuItem);
                int lastIndex = target.Count - 1;
                if (target[lastIndex] is ToolStripSeparator)
                {
                    // The separator is inserted before index, so index moves up to stay past the
                    // last inserted item.
                    index++;
                    target.RemoveAt(lastIndex--);
                    items.Insert(groupIndex + 1, new ToolStripSeparator());
                }
                if (lastIndex <= 0)
                {
                    items.RemoveAt(groupIndex);
                    items.Insert(groupIndex, target[lastIndex]);
                }
            }
      	    // index now points at the last inserted item, and it is below zero only when nothing
      	    // was inserted at index 0. Example: index 3, two ungrouped commands, the second
      	    // modified, addSeparators set: they land at 3 and 4, a separator at 5, index becomes 5
      	    // here, and true is returned without adding a separator.
      	    if (--index < 0)
              return false;
      	    if (trailingSeparator && !(items[index] is ToolStripSeparator))
              items.Insert(++index, new ToolStripSeparator());
      	    return items[index] is ToolStripSeparator;
        }


    static public DirectReador FindReader(NodeConfig node) 
    {
        BDNode bDNode = Utils.Navigator.FindBDNode(node);
        if (bDNode == null) 
        {
            // There are two null cases: no database node only logs a warning, while a missing
            // reader also shows a dialog.
            Logger.Warn(Ks.s76eb5c713ef61a5ddc789fa1);
            return null;
        }

        DirectReador directReador = DirectReador.FindReader(bDNode);
        if (directReador == null) 
            GuiHelper.ShowDialog(Ks.s952784ab0a7e2e5c7b9c104d, true);
        return directReador;
    }


private sealed partial class ClickHandler
{ 
	public ConfigNodeBase command; 

	public void OnClick(object sender, EventArgs e)
	{
		command.Run();
	}
}
    }
