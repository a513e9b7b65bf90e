namespace IBM.XMS.Match.Selector.Impl
{
	using System;
	using System.Collections;
	using System.Text;

	/// <summary> This class manages the information associated with the last conjunction.
	/// When a simple test is added to a conjunction which has an arithmetic expression
	/// and an identifier on the left, and either a literal or a null on the right, then the
	/// arithmetic expression is converted into a conjunction,
	/// </summary>
	sealed internal class ConjunctionImpl : IConjunction
	{
		/// <summary> get the list of simple tests for this instance
		/// </summary>
		/// <value> Array of ISimpleTest
		/// </value>

		public ISimpleTest[] SimpleTests
		{
			get { return simpleTests; }
		}

		/// <summary> get the value of residual
		/// </summary>
		/// <value>
		/// </value>
		public ISelector Residual
		{
			get { return residual; }
		}

		/// <summary> The final list of simple tests for this conjunction.</summary>
		public ISimpleTest[] simpleTests;

		/// <summary> The residual selector for this conjunction.</summary>
		public ISelector residual;

		/// <summary> The temporary list while still parsing the conjunction.</summary>
		private System.Collections.ArrayList tmpSimpleTests = new System.Collections.ArrayList();

		/// <summary> The temporary residual while still parsing the conjunction.</summary>
		private System.Collections.ArrayList tmpResidual = new System.Collections.ArrayList();

		/// <summary> This is a temporary field that gets set to true depending on the type of selector used.</summary>
		public bool alwaysTrue;

		/// <summary> Create a new instance of ConjunctionImpl.
		/// 
		/// </summary>
		/// <param name="simple">is the first simple test in this conjunction
		/// (either this must be non-null)
		/// </param>
		public ConjunctionImpl(ISimpleTest simple)
		{
			tmpSimpleTests.Add(simple);
		}

		/// <summary> Create a new instance of ConjunctionImpl.
		/// 
		/// </summary>
		/// <param name="resid">is the first residual selector in this conjunction
		/// (either this must be non-null)
		/// </param>
		public ConjunctionImpl(ISelector resid)
		{
			tmpResidual.Add(resid);
		}

		/// <summary> This constructor is used if the selector field was null.
		/// 
		/// </summary>
		/// <returns>
		/// </returns>
		public ConjunctionImpl()
		{
			alwaysTrue = true;
		}

		/// <summary> Add another simple test to the conjunction.
		/// 
		/// </summary>
		/// <param name="newTest">is the additional <see cref="ISimpleTest"/> required for this conjunction.
		/// </param>
		/// <returns> true if the current conjunction is still satisfiable, and false otherwise.
		/// </returns>
		public bool And(ISimpleTest newTest)
		{
			for (int i = 0; i < tmpSimpleTests.Count; i++)
			{
				ISimpleTest another = (ISimpleTest) tmpSimpleTests[i];
				// Only one simple test per identifier name is kept; a second test on the same name
				// is merged into the first.
				if (another.Identifier.Name.Equals(newTest.Identifier.Name))
				{
					// Combine reports whether the merged test can still be satisfied, so false
					// here makes the whole conjunction false.
					return another.Combine(newTest);
				}
			}
			tmpSimpleTests.Add(newTest);
			// Any added test means the conjunction no longer matches everything.
			alwaysTrue = false;
			return true;
		}

		/// <summary> Add another residual selector to the conjunction.
		/// 
		/// </summary>
		/// <param name="newResid">is the addtional <see cref="ISelector"/> required for this conjunction.
		/// </param>
		public void And(ISelector newResid)
		{
			tmpResidual.Add(newResid);
			alwaysTrue = false;
		}

		/// <summary> Organize the members of the conjunction in the following way:
		/// Extract implicit simple tests from residuals. Remove simple tests associated
		/// with identifiers that don't appear in any residuals. Sort the simple tests
		/// according to their identifier's ordinalPosition numbers.
		/// </summary>
		/// <returns> true iff the resulting conjunction is not simply 'false', i.e. can
		/// evaluate to true sometimes.
		/// </returns>
		public bool Organize()
		{
			// Residuals are reduced first so that tests they imply are merged into the simple
			// tests before those are pruned and sorted.
			if (tmpResidual.Count > 0)
			{
				IList[] equatedIds = FindEquatedIdentifiers();
				// Each pass returns only the identifiers newly equated by that pass, so the loop
				// stops once a pass equates nothing more or no residuals are left.
				while (equatedIds != null && tmpResidual.Count > 0)
				{
					equatedIds = ReduceResidual(equatedIds);
					// An empty array is the marker for an unsatisfiable conjunction, which is
					// distinct from null (nothing new equated).
					if (equatedIds != null && equatedIds.Length == 0)
					{
                        return false;
					}
				}
			}

			int i = 0;
			// The index advances only when a test is kept, because RemoveAt shifts the later items
			// down.
			while (i < tmpSimpleTests.Count)
			{
                if (((SimpleTestImpl) tmpSimpleTests[i]).ShedSubtests(tmpResidual))
				{
					i++;
				}
				else
				{
					tmpSimpleTests.RemoveAt(i);
				}
			}

			// A *very* simple sort algorithm to order the tests by
			// their Identifier's ordinalPostion value.
			for (i = 0; i < tmpSimpleTests.Count - 1; i++)
			{
				for (int j = i + 1; j < tmpSimpleTests.Count; j++)
				{
					ISimpleTest prev = (ISimpleTest) tmpSimpleTests[i];
					ISimpleTest next = (ISimpleTest) tmpSimpleTests[j];
					// Two tests on one ordinal position should have been merged by And, so a tie
					// is treated as a broken invariant.
					if (next.Identifier.OrdinalPosition < prev.Identifier.OrdinalPosition)
					{
						tmpSimpleTests[j] = prev;
						tmpSimpleTests[i] = next;
					}
					else if (next.Identifier.OrdinalPosition == prev.Identifier.OrdinalPosition)
					{
						throw new System.InvalidOperationException();
					}
				}
			}
			simpleTests = (ISimpleTest[]) tmpSimpleTests.ToArray(typeof (ISimpleTest));
			// The temporary lists are cleared so that a second call fails instead of reorganizing
			// a second time.
			tmpSimpleTests = null;

			for (i = 0; i < tmpResidual.Count; i++)
			{
				if (residual == null)
				{
					residual = (ISelector) tmpResidual[i];
				}
				else
				{
					// Remaining residuals are folded left: with r1, r2 and r3 the result is (r1
					// AND r2) AND r3.
					residual = new OperatorImpl(SelectorConstants.AND, residual, (ISelector) tmpResidual[i]);
				}
			}
			tmpResidual = null;
			// This is true only when nothing at all is left to test.
			alwaysTrue = (simpleTests.Length == 0) && (residual == null);

			return true;
		}

		// Collect the identifier names and equated constants.
		private System.Collections.IList[] FindEquatedIdentifiers()
		{
			// Null means no identifier is equated; index 0 holds names and index 1 holds values in
			// parallel.
			System.Collections.IList[] equatedIds = null;
			for (int i = 0; i < tmpSimpleTests.Count; i++)
			{
				ISimpleTest test = (ISimpleTest) tmpSimpleTests[i];
				if (test.Kind == SimpleTestConstants.NULL)
				{
					if (equatedIds == null)
					{
						equatedIds = new System.Collections.IList[]{new System.Collections.ArrayList(), new System.Collections.ArrayList()};
					}
					equatedIds[0].Add(test.Identifier.Name);
					// A null value stands for the identifier being null, so a substituted literal
					// then evaluates to unknown.
					equatedIds[1].Add(null);
				}
				else
				{
					System.Object val_Renamed = test.Value;
					if (val_Renamed != null)
					{
						if (equatedIds == null)
						{
							equatedIds = new System.Collections.IList[]{new System.Collections.ArrayList(), new System.Collections.ArrayList()};
						}
						equatedIds[0].Add(test.Identifier.Name);
						equatedIds[1].Add(val_Renamed);
					}
				}
			}
			return equatedIds;
		}

		// Look for residual selectors of the form x = Identifier. In that case,
		// see if we know what Identifier is equal to already (from tmpSimpleTests).
		// This is a fairly specific substitution routine - for instance the residual 
		// could be ignored if it only has dependencies on this value, but we wouldn't
		// be able to reduce it. 
		private System.Collections.IList[] ReduceResidual(System.Collections.IList[] equatedIds)
		{
			System.Collections.IList[] retValue = null;

			int i = 0;
			while (i < tmpResidual.Count)
			{
				IOperator oper = Substitute((IOperator) tmpResidual[i], equatedIds);
				// The expression still involves several identifiers, so it stays a residual in its
				// substituted form.
				if (oper.NumIds > 0 && !Matching.IsSimple(oper))
				{
					tmpResidual[i++] = oper;
					continue;
				}
				else if (oper.NumIds == 1)
				{
					ISelector sel = Matching.Transformer.DNF(oper);
					// A disjunction cannot become one simple test, so it is kept as a residual.
					if (sel is IOperator && ((IOperator) sel).Op == SelectorConstants.OR)
					{
						tmpResidual[i++] = oper;
						continue;
					}
					ISimpleTest test = new SimpleTestImpl(sel);
					// Adding the test may merge it into an existing one; if the merge is
					// unsatisfiable the whole conjunction fails.
					if (!And(test))
					{
						return new System.Collections.IList[0];
					}
					// The index is not advanced because the removal shifts the next residual into
					// slot i.
					tmpResidual.RemoveAt(i);
					if (test.Kind == SimpleTestConstants.NULL)
					{
						if (retValue == null)
						{
							retValue = new System.Collections.IList[]{new System.Collections.ArrayList(), new System.Collections.ArrayList()};
						}
						retValue[0].Add(test.Identifier.Name);
						retValue[1].Add(null);
					}
					else
					{
						System.Object val_Renamed = test.Value;
						if (val_Renamed != null)
						{
							if (retValue == null)
							{
								retValue = new System.Collections.IList[]{new System.Collections.ArrayList(), new System.Collections.ArrayList()};
							}
							retValue[0].Add(test.Identifier.Name);
							retValue[1].Add(val_Renamed);
						}
					}
					continue;
				}
				else
				{
					// With no identifiers left, the expression is constant; an unknown or false
					// result makes the conjunction false.
					System.Object val_Renamed = Matching.Evaluator.Eval(oper);
					if (val_Renamed == null || !((System.Boolean) val_Renamed))
					{
						return new System.Collections.IList[0];
					}
					tmpResidual.RemoveAt(i);
					continue;
				}
			}
			return retValue;
		}

		// Substitute equated identifiers with their values throughout this
		// selector. Return a new selector only if the operation changed the
		// selector.
		private static IOperator Substitute(IOperator oper, System.Collections.IList[] equatedIds)
		{
			ISelector operand0 = oper.Operands[0];
			ISelector operand1 = oper.Operands.Length == 1?null:oper.Operands[1];
			if (operand0 is Identifier)
			{
				operand0 = Substitute((Identifier) operand0, equatedIds);
			}
			else if (operand0 is IOperator)
			{
				operand0 = Substitute((IOperator) operand0, equatedIds);
			}
			// A null operand propagates as null to the caller.
			if (operand0 == null)
				return null;
			if (operand1 != null)
			{
				if (operand1 is Identifier)
				{
					operand1 = Substitute((Identifier) operand1, equatedIds);
				}
				else if (operand1 is IOperator)
				{
					operand1 = Substitute((IOperator) operand1, equatedIds);
				}
				if (operand1 == null)
					return null;
			}
			// Returning the same instance lets callers detect that nothing changed.
			if (operand0 == oper.Operands[0] && (operand1 == null || operand1 == oper.Operands[1]))
				return oper;

			if (oper is ILikeOperator)
			{
				// A LIKE operator is rebuilt with its compiled pattern and escape so that only the
				// operand changes.
				LikeOperatorImpl lop = (LikeOperatorImpl) oper;
				return new LikeOperatorImpl(lop.Op, operand0, lop.InternalPattern, lop.Pattern, lop.Escaped, lop.Escape);
			}
			if (operand1 != null)
			{
				return new OperatorImpl(oper.Op, operand0, operand1);
			}
			return new OperatorImpl(oper.Op, operand0);
		}

		// Return a new Literal if this identifier was equated to a literal, otherwise
		// return this identifier.
		private static ISelector Substitute(Identifier id, System.Collections.IList[] equatedIds)
		{
			for (int i = 0; i < equatedIds[0].Count; i++)
			{
				if (id.Name.Equals(equatedIds[0][i]))
				{
					// The literal carries the equated value, which may be null.
					return new LiteralImpl(equatedIds[1][i]);
				}
			}
			return id;
		}

		public override System.String ToString()
		{
			// Before Organize has run, the result is not known yet.
			if (simpleTests == null)
				return "unknown";
			if (alwaysTrue)
				return "true";
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			System.String and = "";
			for (int i = 0; i < simpleTests.Length; i++)
			{
				buf.Append(and).Append(simpleTests[i]);
				and = " AND ";
			}
			if (residual != null)
			{
				buf.Append(and).Append(residual);
			}
			return buf.ToString();
		}
	}
}
