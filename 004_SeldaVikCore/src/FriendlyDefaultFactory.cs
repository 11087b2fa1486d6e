/*
 * Asks an ordered list of default providers for a type's default value and returns the value from
 * the first provider that accepts the type.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core
{
    public sealed class FriendlyDefaultFactory
    {
        private IReadOnlyList<IFriendlyDefaultProvider> defaultProviders;

        public FriendlyDefaultFactory(IReadOnlyList<IFriendlyDefaultProvider> defaultProviders)
        {
            if (defaultProviders == null)
            {
                throw new ArgumentNullException(nameof(defaultProviders));
            }

            this.defaultProviders = defaultProviders;
        }

        /// <summary>
        /// Providers earlier in the list take precedence, and each success invokes the provider's
        /// function, so a fresh value is produced every time. When no provider accepts the type,
        /// the result is false with null.
        /// </summary>
        public bool TryGetDefault(Type t, out object defaultValue)
        {
            for (int i = 0; i < defaultProviders.Count; i++)
            {
                if (defaultProviders[i].TryGetProvider(t, out var provider))
                {
                    defaultValue = provider();
                    return true;
                }
            }

            defaultValue = null;
            return false;
        }

        /// <summary>
        /// Each access builds a new factory with no providers, whose lookups always return false.
        /// </summary>
        public static FriendlyDefaultFactory Null => new FriendlyDefaultFactory(Array.Empty<IFriendlyDefaultProvider>());
    }
}
