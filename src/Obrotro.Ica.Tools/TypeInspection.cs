using System;
using System.Linq.Expressions;

namespace Obrotro.Ica.Tools
{
  //SUMMARY: Names of members, read from expressions.
  public static class TypeInspection
  {
    //SUMMARY: The name of the member in an expression such as: () => this.X
    public static String NameOf<T>(Expression<Func<T>> expression)
    {
      return ((MemberExpression)expression.Body).Member.Name;
    }
  }
}
