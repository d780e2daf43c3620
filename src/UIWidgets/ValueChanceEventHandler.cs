/*
 * Delegate signature for value-change notifications that carry a sender and event arguments.
 */
using System;

namespace Pug.UIWidgets
{
    public delegate void ValueChangeEventHandler(object sender, EventArgs e);
}
