/*
 * Declares DataType: five constants numbered zero to four in declaration order, with title as the
 * default value.
 */
using System;using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
namespace ObnoRex.ResidentialWarmMonomer.ProgressUtil{
  public enum DataType{
    title,
    max,
    min,
    value,
    count
  }
}
