/*
 * Delegate types for callbacks taking zero to four arguments, each passed by ref so a handler can
 * change the caller's values.
 */
using UnityEngine;

public delegate void Callback();
public delegate void Callback<Type1>(ref Type1 Argument1);
public delegate void Callback<Type1, Type2>(ref Type1 Argument1, ref Type2 Argument2);
public delegate void Callback<Type1, Type2, Type3>(ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3);
public delegate void Callback<Type1, Type2, Type3, Type4>(ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4);
