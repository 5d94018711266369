/*
 * Defines a byte-sized set of icon identifiers and the two kinds of connection.
 */
using UnityEngine;

public enum Icons : byte { noone, ok, cancel, defaultItem, basket_start, hand, handPoint, arrowDown, arrowRight, wateringCan, foodSack, idleIcon, coinIcon, goodsIcon, citizen, area, people, basket_collect, wip, flip, facebook, }

public enum ConnectionType { Connection, ModifyNode}
