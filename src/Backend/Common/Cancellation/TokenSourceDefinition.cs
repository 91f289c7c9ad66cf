using System;

namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// Names one token source in the hierarchy: a source is linked to its parent's, so cancelling
    /// a parent cancels its children. Two definitions with the same path name the same source.
    /// </summary>
    public sealed class TokenSourceDefinition : IEquatable<TokenSourceDefinition>
    {
        private const string PathSeparator = "/";

        public TokenSourceDefinition(string id, TokenSourceDefinition parent = null)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            Id = id;
            Parent = parent;
            Path = parent == null ? id : parent.Path + PathSeparator + id;
        }

        public string Id { get; }

        public TokenSourceDefinition Parent { get; }

        /// <summary>
        /// The ids from the root down to this one.
        /// </summary>
        public string Path { get; }

        public TokenSourceDefinition GetChildDefinition(string id)
        {
            return new TokenSourceDefinition(id, this);
        }

        /// <summary>
        /// True for this definition and every definition below it.
        /// </summary>
        public bool IsSelfOrAncestorOf(TokenSourceDefinition other)
        {
            return other != null && (other.Path == Path || other.Path.StartsWith(Path + PathSeparator, StringComparison.Ordinal));
        }

        public bool Equals(TokenSourceDefinition other)
        {
            return other != null && other.Path == Path;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TokenSourceDefinition);
        }

        public override int GetHashCode()
        {
            return Path.GetHashCode();
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
