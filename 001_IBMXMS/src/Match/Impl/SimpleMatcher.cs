using System;
using System.Collections.Generic;
using IBM.XMS.Util;
using IBM.XMS.Match.Selector;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
	/// <summary>
	/// Matcher for one identifier. IS NULL and IS NOT NULL tests get their own children, other
	/// tests go to HandlePut, HandleGet and HandleRemove in subclasses, and selectors with no test
	/// on this identifier go to the base matcher.
	/// </summary>
	abstract class SimpleMatcher : ContentMatcher
	{
		/** Test kind for IS NULL */
		private const int IS_NULL = 4;

		/** Test kind for IS NOT NULL */
		private const int IS_NOT_NULL = 5;

		/** Identifier for matching */
		internal Identifier id;

		/** Child for null values */
		private ContentMatcher nullChild;

		/** Child for non-null values */
		private ContentMatcher notNullChild;


		internal SimpleMatcher(Identifier id) : base(id.OrdinalPosition)
		{
			this.id = id;
		}

		/**
		 * Test is matcher is empty (virtual)
		 * @return bool
		 */
		internal virtual bool IsEmpty
		{
			get
			{
				return nullChild == null && notNullChild == null;
			}
		}

		/**
		 * Insert selector and object
		 * @param selector
		 * @param obj
		 * @param subExpr
		 */
		internal override void Put(IConjunction selector, MatchTarget obj,
			InternTable subExpr)
		{
			ISimpleTest test = Factory.FindTest(this.ordinalPosition, selector);
			if (test == null)
			{
				base.Put(selector, obj, subExpr);
				return;
			}
			ContentMatcher child;
			int kind = test.Kind;
			if (kind == IS_NULL)
			{
				child = nullChild = NextMatcher(selector, nullChild);
			}
			else if (kind == IS_NOT_NULL)
			{
				child = notNullChild = NextMatcher(selector, notNullChild);
			}
			else
			{
				HandlePut(test, selector, obj, subExpr);
				return;
			}
			child.Put(selector, obj, subExpr);
		}

		/**
		 * Search for matches on a value
		 * @param val
		 * @param msg
		 * @param cache
		 * @param result
		 */
		internal override void Get(Object val, IMatchSpaceKey msg,
			IEvalCache cache, ISearchResults result)
		{
			// A null val means the value is not known yet, so it is read from the message. A value
			// that is still null selects only the null branch.
			if (val == null && msg != null)
			{
				val = msg.GetIdentifierValue(id, false);
			}
			if (val == null)
			{
				if (nullChild != null)
				{
					nullChild.Get(null, msg, cache, result);
				}
			}
			else
			{
				HandleGet(val, msg, cache, result);
				if (notNullChild != null)
				{
					notNullChild.Get(null, msg, cache, result);
				}
			}
			// The base matcher is always searched as well, because it holds selectors that do not
			// test this identifier.
			base.Get(null, msg, cache, result);
		}

		/**
		 * Remove selector and object
		 * @param selector
		 * @param obj
		 * @param subExpr
		 * @param parentId
		 * @return ContentMatcher
		 */
		internal override ContentMatcher Remove(IConjunction selector,
			MatchTarget obj, InternTable subExpr, int parentId)
		{
			ISimpleTest test = Factory.FindTest(this.ordinalPosition, selector);
			if (test == null)
			{
				base.Remove(selector, obj, subExpr, this.ordinalPosition);
			}
			else
			{
				int kind = test.Kind;
				if (kind == IS_NULL)
				{
					nullChild = nullChild.Remove(selector, obj, subExpr,
						this.ordinalPosition);
				}
				else if (kind == IS_NOT_NULL)
				{
					notNullChild = notNullChild.Remove(selector, obj, subExpr,
						this.ordinalPosition);
				}
				else
				{
					HandleRemove(test, selector, obj, subExpr,
						this.ordinalPosition);
				}
			}
			// An emptied matcher returns its vacant child to take its place. A DifficultMatcher
			// replacement takes the parent's ordinal position.
			if (IsEmpty)
			{
				if (this.vacantChild is DifficultMatcher)
				{
					this.vacantChild.ordinalPosition = parentId;
				}
				return this.vacantChild;
			}
			return this;
		}

		// handle changing / adding selector and object
		internal abstract void HandlePut(ISimpleTest test,
			IConjunction selector, MatchTarget obj, InternTable subExpr);

		// handle requesting matching for a particular value
		internal abstract void HandleGet(Object val, IMatchSpaceKey msg,
			IEvalCache cache, ISearchResults result);

		// handle removing selector and object
		internal abstract void HandleRemove(ISimpleTest test,
			IConjunction selector, MatchTarget obj, InternTable subExpr,
			int parentId);
	}
}
