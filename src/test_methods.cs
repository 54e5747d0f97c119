/*
 * Runs a demo of argument combinations against methods marked with MultiMethod. Base declares
 * three marked virtual methods taking object parameters, each printing a fixed label. Test derives
 * from Base and adds methods with narrower parameter types that print their own labels. Demo
 * builds a Test through MultiMethods.Activator and calls the marked methods through a Base cast,
 * then calls two Test methods directly.
 */
using System;
using MultiMethods;

public class Base {
	
	[MultiMethod]
	public virtual void DispatchPair (object a, object b)
	{
		Console.WriteLine ("foo(object, object)");
	}

	
	[MultiMethod]
	public virtual void DispatchJagged (object[][] a)
	{
		Console.WriteLine ("bar(object[][])");
	}

	[MultiMethod]
	public virtual void DispatchSingle (object a)
	{
		Console.WriteLine ("obj(object)");
	}
}

public class Ancestor {
}
public class Descendant : Ancestor {
}
public class Unrelated { }
public class Leaf : Descendant { }

public enum Variant { One, Two }

public class Test : Base {
	protected void IntWithAncestor (int a, Ancestor b)
	{
		Console.WriteLine ("foo(int, A)");
	}

	protected void IntWithLong (int a, long b)
	{
		Console.WriteLine ("foo(int, long)");
	}

	protected void LongWithInt (long a, int b)
	{
		Console.WriteLine ("foo(long, int)");
	}

	protected void LongWithDescendant (long a, Descendant b)
	{
		Console.WriteLine ("foo(long, B)");
	}

	protected void DescendantWithAncestor (Descendant a, Ancestor b)
	{
		Console.WriteLine ("foo(B, A)");
	}

	protected void AncestorWithVariant (Ancestor a, Variant b)
	{
		// Variant.One prints "One"; any other value, including Two, prints "Two".
		Console.WriteLine ("foo(A, S.{0})", b == Variant.One ? "One" : "Two");
	}

	protected void DescendantJagged (Descendant[][] a)
	{
		Console.WriteLine("bar(B[][])");
	}

	protected void LeafJagged (Leaf[][] a)
	{
		Console.WriteLine("bar(D[][])");
	}

	public virtual void SingleAncestor (Ancestor a)
	{
		Console.WriteLine ("obj(A)");
	}

	public virtual void AncestorArray (Ancestor[] a)
	{
		Console.WriteLine ("obj(A[])");
	}

	public virtual void DescendantArray (Descendant[] a)
	{
		Console.WriteLine ("obj(B[])");
	}
}

class Demo
{
	/// <summary>
	/// Boxing to object keeps each argument's own type: 0 stays Int32, 0L Int64, and Variant.One
	/// the enum. Empty jagged arrays still carry their element type.
	/// </summary>
	static void demo (Test t)
	{
		((Base)t).DispatchPair (0, new Descendant ());
		((Base)t).DispatchPair (0L, new Descendant ());
		((Base)t).DispatchPair (new Descendant (), new Descendant ());
		((Base)t).DispatchPair (new Descendant (), new Ancestor ());
		((Base)t).DispatchPair (new Descendant (), Variant.One);
		((Base)t).DispatchPair (new Descendant (), new Unrelated());

		((Base)t).DispatchJagged (new Descendant[0][]);
		((Base)t).DispatchJagged (new Leaf[0][]);
		((Base)t).DispatchJagged (new Unrelated[0][]);

		((Base)t).DispatchPair (1, 2L);
		((Base)t).DispatchPair (1L, 2);

		// These two calls go to Test directly, with no Base cast and no marked method.
		t.SingleAncestor(new Descendant());
		t.DescendantArray(new Descendant[0]);
	}

	public static void Main (string[] args)
	{
		Test a;
		// The cast to Test throws InvalidCastException if the returned object is not a Test.
		a = (Test)MultiMethods.Activator.CreateInstance (typeof (Test));

		demo (a);
	}
}
