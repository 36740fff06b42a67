/*
 * Callback signature taking an Exception; any void single-Exception method matches it.
 */
using System;

namespace Tvsu.Sdk
{
    public delegate void showErrMsgDelegate(Exception e);
}
