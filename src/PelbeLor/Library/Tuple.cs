/*
 * Small two- and three-element value holders, used for example to pair a sprite renderer with its
 * saved sorting order. Each field is set once by the constructor and cannot change afterwards, and
 * because the constructors are internal, code in other assemblies builds them through the static
 * Create helpers, which also infer the type arguments.
 */
namespace PelbeLor.Library
{
    public class Tuple<T1, T2>
    {
        public T1 First { get; private set; }
        public T2 Second { get; private set; }

        /// <summary>
        /// Private setters mean this is the only place the values are assigned.
        /// </summary>
        internal Tuple(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }

    public class Tuple<T1, T2, T3>
    {
        public T1 First { get; private set; }
        public T2 Second { get; private set; }
        public T3 Third { get; private set; }

        internal Tuple(T1 first, T2 second, T3 third)
        {
            First = first;
            Second = second;
            Third = third;
        }
    }

    public static class Tuple
    {
        public static Tuple<T1, T2> Create<T1, T2>(T1 first, T2 second)
        {
            var tuple = new Tuple<T1, T2>(first, second);

            return tuple;
        }

        public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 first, T2 second, T3 third)
        {
            var tuple = new Tuple<T1, T2, T3>(first, second, third);

            return tuple;
        }
    }
}
