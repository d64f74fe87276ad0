/*
 * Defines byte-sized codes for unary and binary math operations; in each enum the zero value means
 * no operation.
 */
using System;

public enum MathUnOp : byte
{
	NoUOP=0,
	Negative=1,
	BitInv=2,
	AbsoluteValue=3,
	SquareRoot=4,
	Sine=5,
	Cosine=6,
	Tangent=7,
	Cosecant=8,
	Secant=9,
	Cotangent=10,
	NaturalLog=11,
	CommonLog=12,
	Random=13
}
public enum MathBinOp : byte
{
	NoBOP=0,
	Add=1,
	Sub=2,
	Mul=3,
	Div=4,
	Pow=5,
	BitAND=6,
	BitOR=7,
	BitXOR=8,
	BitShiftLeft=9,
	BitShiftRight=10,
	Mod=11
}
