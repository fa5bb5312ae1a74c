/*
 * Raises SelectMember with a null argument when a second mouse press comes before the 300 ms
 * timer, started by the first press, ticks.
 */
using System;




using System.Windows.Forms;
 
 

namespace BelreRex {
public class ListBoxControl : System.Windows.Forms.ListBox
{

    public event CommonAction SelectMember;

    Timer timer = new Timer();

    public ListBoxControl()
    {

        timer.Enabled = false;

        timer.Interval = 300;

        timer.Tick += new EventHandler(timer_Tick);
    }

    void timer_Tick(object sender, EventArgs e)

    { 

        timer.Enabled = false;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    { 
        // A running timer marks a second press; stopping it makes the next press start a new pair.
        if(timer.Enabled)

        { 
            if (SelectMember != null)
                SelectMember(null);
 
            timer.Enabled = false;

        }

        else

        {

            timer.Enabled = true;

        } 

        base.OnMouseDown(e);
    }

}

}
