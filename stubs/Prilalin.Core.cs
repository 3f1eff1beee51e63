// Stand-in for the maker's Prilalin.Core library (events, typed handlers, output views, exception
// formatters), with only the members this service calls.
namespace Prilalin.Core.Events
{
	public interface IEventHandler
	{
		void Handle(string text);
	}

	public interface IEventAggregator
	{
		void Subscribe(IEventHandler handler);

		void Publish(string text);
	}

	public class EventAggregator : List<IEventHandler>, IEventAggregator
	{
		public void Subscribe(IEventHandler handler) => Add(handler);

		public void Publish(string text) => ForEach(handler => handler.Handle(text));
	}
}

namespace Prilalin.Core.Objects.Handlers
{
	public interface ITypedHandler
	{
		Type HandledType { get; }
	}

	public interface ITypedHandlerLookup<T> where T : ITypedHandler
	{
		void AddNewHandler(T handler);

		T GetHandler(Type type);
	}

	// Finds the handler of a type or of its nearest base type, else the fallback.
	public class TypedHandlerLookup<T>(T fallback) : Dictionary<Type, T>, ITypedHandlerLookup<T> where T : ITypedHandler
	{
		public void AddNewHandler(T handler) => this[handler.HandledType] = handler;

		public T GetHandler(Type type) => type == null ? fallback : TryGetValue(type, out var handler) ? handler : GetHandler(type.BaseType);
	}
}

namespace Prilalin.Core.Output
{
	using Prilalin.Core.Events;
	using Prilalin.Core.Objects.Handlers;
	using Prilalin.Core.Output.Formatting;

	public interface IView
	{
		IEventAggregator EventObject { get; }

		void Print(Exception e, string message);
	}

	public class View(IEventAggregator eventObject, ITypedHandlerLookup<IExceptionFormatter> formatters) : IView
	{
		public IEventAggregator EventObject => eventObject;

		public void Print(Exception e, string message) =>
			eventObject.Publish(message + Environment.NewLine + formatters.GetHandler(e.GetType()).Format(e));
	}

	// Appends each published text, with the time, to SecureConnect5.log in its folder.
	public class ApplicationLogView(string logFileBasePath) : IEventHandler
	{
		public void Handle(string text)
		{
			lock (this)
				File.AppendAllText(Path.Combine(Directory.CreateDirectory(logFileBasePath).FullName, "SecureConnect5.log"),
					$"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
		}
	}
}

namespace Prilalin.Core.Output.Formatting
{
	using Prilalin.Core.Objects.Handlers;

	public interface IExceptionFormatter : ITypedHandler
	{
		string Format(Exception e);
	}

	public class GenericExceptionFormatter : IExceptionFormatter
	{
		public Type HandledType => typeof(Exception);

		public string Format(Exception e) => e.ToString();
	}

	public class AggregateExceptionFormatter : IExceptionFormatter
	{
		public Type HandledType => typeof(AggregateException);

		public string Format(Exception e) => string.Join(Environment.NewLine, ((AggregateException)e).Flatten().InnerExceptions);
	}
}
