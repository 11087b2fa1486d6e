/*
 * Chooses a converter between two types from a list of factories sorted by their Priority value.
 * CanConvert asks whether any factory accepts the pair. GetConverter logs the request, takes the
 * first accepting factory in ascending Priority order, creates the converter, and logs its warning
 * if it has one. The static Registry property holds a shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime
{
	public class TypeConverterRegistry
	{
		public static TypeConverterRegistry Registry { get; set; }

		private readonly List<ITypeConverterFactory> converters;
		public IReadOnlyList<ITypeConverterFactory> Converters => converters;

		private readonly ILogger logger;

		public TypeConverterRegistry(IEnumerable<ITypeConverterFactory> converters, ILogger logger)
		{
			if (converters == null) throw new ArgumentNullException(nameof(converters));
			if (logger == null) throw new ArgumentNullException(nameof(logger));
			this.converters = converters.ToList();
			var comparer = new DelegateComparer<ITypeConverterFactory>((f1, f2) => f1.Priority().CompareTo(f2.Priority()));
			// Sorting puts lower Priority values first, so they win in both queries. List.Sort is
			// not stable, so factories with equal priority can end up in any order.
			this.converters.Sort(comparer);
			this.logger = logger;
		}

		public bool CanConvert(Type from, Type to)
		{
			return converters.Where(tc => tc.CanConvert(from, to)).FirstOrDefault() != null;
		}

		public ITypeConverter GetConverter(Type from, Type to)
		{
			var fromName = from.Name;
			// The log text includes only the first type argument, so a List<int> prints as 'List`1
			// of Int32'.
			if (from.IsGenericType_FixUWP())
			{
				fromName += " of " + from.GetGenericArguments_FixUWP()[0].Name;
			}
			var toName = to.Name;
			if (to.IsGenericType_FixUWP())
			{
				toName += " of " + to.GetGenericArguments_FixUWP()[0].Name;
			}
			logger.Log(NotificationSeverity.Info, $"Creating Converter from {fromName} to {toName}");
			// First throws InvalidOperationException when no factory accepts the pair, so callers
			// should check CanConvert first.
			var converterFactory = converters.Where(tc => tc.CanConvert(from, to)).First();

			var converter = converterFactory.CreateConverter(from, to);
			if (converter.Warning)
			{
				logger.Log(NotificationSeverity.Warning, converter.WarnMessage);
			}
			return converter;
		}
	}
}
