/*
 * Describes a device found by an adapter and builds such descriptions. Identity rests on interface
 * and address alone: Equals and GetHashCode ignore name, manufacturer, attributes and source
 * types, so two descriptions of one device match in sets and lookups. The nested builder collects
 * the fields through chained calls. Build copies them into a new DeviceInfo, which has no setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Descriptor of a device as an adapter found it: interface and address identify it; name,
    /// manufacturer, attributes and source types describe it. Immutable; a changed description is
    /// a new DeviceInfo built with DeviceInfoBuilder.
    /// </summary>
    public class DeviceInfo : IEquatable<DeviceInfo>
    {
        private DeviceInfo(ConnectionInterface connectionInterface, string address, string name, string manufacturer,
            IReadOnlyList<SydenorAttribute> supportedAttributes, DeviceSourceType supportedSourceTypes)
        {
            Interface = connectionInterface;
            Address = address;
            Name = name;
            Manufacturer = manufacturer;
            SupportedAttributes = supportedAttributes;
            SupportedSourceTypes = supportedSourceTypes;
        }

        public ConnectionInterface Interface { get; }

        public string Address { get; }

        public string Name { get; }

        public string Manufacturer { get; }

        public IEnumerable<SydenorAttribute> SupportedAttributes { get; }

        public DeviceSourceType SupportedSourceTypes { get; }

        /// <summary>
        /// Two descriptors of one device (same interface and address) are equal whatever they
        /// say about it.
        /// </summary>
        public bool Equals(DeviceInfo other)
        {
            return other != null && Interface == other.Interface && Address == other.Address;
        }

        public override bool Equals(object obj) => Equals(obj as DeviceInfo);

        /// <summary>
        /// Hashes only the fields Equals compares, so equal descriptors share a hash; a null
        /// address contributes 0.
        /// </summary>
        public override int GetHashCode() => ((int)Interface * 397) ^ (Address?.GetHashCode() ?? 0);

        public override string ToString() =>
            $"{Interface} {Address} \"{Name}\" ({Manufacturer}), attributes: {string.Join(",", SupportedAttributes)}, sources: {SupportedSourceTypes}";

        public class DeviceInfoBuilder
        {
            private readonly ConnectionInterface connectionInterface;
            private readonly string address;
            private readonly List<SydenorAttribute> attributes = new List<SydenorAttribute>();
            private string name;
            private string manufacturer;
            private DeviceSourceType sourceTypes;

            public DeviceInfoBuilder(ConnectionInterface connectionInterface, string address)
            {
                this.connectionInterface = connectionInterface;
                // Address is required. The ANT overload passes channelId?.Address, so a null
                // channel id also ends in ArgumentNullException here.
                this.address = address ?? throw new ArgumentNullException(nameof(address));
            }

            public DeviceInfoBuilder(ConnectionInterface connectionInterface, AntChannelId channelId)
                : this(connectionInterface, channelId?.Address)
            {
            }

            public DeviceInfoBuilder Name(string value)
            {
                name = value;
                return this;
            }

            public DeviceInfoBuilder Manufacturer(string value)
            {
                manufacturer = value;
                return this;
            }

            public DeviceInfoBuilder AddAttributes(IEnumerable<SydenorAttribute> values)
            {
                // A null sequence adds nothing, and a value already present is skipped, so the
                // list keeps first-seen order without duplicates: adding Power, Speed, Power gives
                // Power, Speed.
                foreach (var value in values ?? Enumerable.Empty<SydenorAttribute>())
                {
                    if (!attributes.Contains(value))
                    {
                        attributes.Add(value);
                    }
                }

                return this;
            }

            public DeviceInfoBuilder AddAttributes(params SydenorAttribute[] values)
            {
                // The cast picks the IEnumerable overload; without it the call would resolve to
                // this params method again and recurse.
                return AddAttributes((IEnumerable<SydenorAttribute>)values);
            }

            public DeviceInfoBuilder AddSourceTypes(DeviceSourceType types)
            {
                // Source types are flags merged by OR, so repeated calls accumulate, while
                // RemoveSourceTypes clears only the bits it is given.
                sourceTypes |= types;
                return this;
            }

            public DeviceInfoBuilder RemoveSourceTypes(DeviceSourceType types)
            {
                sourceTypes &= ~types;
                return this;
            }

            public DeviceInfo Build()
            {
                // ToList copies the attributes, so a DeviceInfo built earlier does not change when
                // the same builder gets more attributes later.
                return new DeviceInfo(connectionInterface, address, name, manufacturer, attributes.ToList(), sourceTypes);
            }
        }
    }
}
