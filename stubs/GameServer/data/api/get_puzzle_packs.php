{
	"Packs": [
		{ "ID": 1000, "Name": "Starter Landscapes", "Desc": "Two landscapes to start with.", "Count": 2, "EditedDateUTC": "2026-01-01 00:00:00", "IsFree": true, "StoreTag": "Free", "FeaturePriority": 1 },
		{ "ID": 1001, "Name": "Starter Animals", "Desc": "Two animals to start with.", "Count": 2, "EditedDateUTC": "2026-01-01 00:00:00", "IsFree": true, "StoreTag": "Free", "FeaturePriority": 2 },
		{ "ID": 10, "Name": "Flowers", "Desc": "Two flowers, free.", "Count": 2, "EditedDateUTC": "2026-01-01 00:00:00", "IsFree": true, "StoreTag": "Free", "FeaturePriority": 3 },
		{ "ID": 20, "Name": "Lighthouses", "Desc": "Two lighthouses.", "Count": 2, "EditedDateUTC": "2026-01-01 00:00:00", "CurrentPriceTier": 1, "OriginalPriceTier": 2, "StoreTag": "Sale", "FeaturePriority": 4, "Recommended": [21] },
		{ "ID": 21, "Name": "Old Cities", "Desc": "Two old cities.", "Count": 2, "EditedDateUTC": "2026-01-01 00:00:00", "CurrentPriceTier": 2, "OriginalPriceTier": 2, "StoreTag": "New", "FeaturePriority": 5, "Recommended": [20] }
	],
	"UpgradeBundles": [
		{ "ID": 2, "GroupId": 1, "Name": "Premium", "PackIDs": [20] },
		{ "ID": 4, "GroupId": 2, "Name": "Premium", "PackIDs": [21] },
		{ "ID": 9, "GroupId": 4, "Name": "Premium", "PackIDs": [20, 21] },
		{ "ID": 13, "GroupId": 3, "Name": "Premium", "PackIDs": [20, 21] },
		{ "ID": 17, "GroupId": 1, "Name": "Premium", "PackIDs": [] }
	],
	"Categories": [
		{ "ID": 1, "Name": "Free", "ShortName": "Free", "PackIDs": [1000, 1001, 10] },
		{ "ID": 2, "Name": "Popular", "ShortName": "Popular", "PackIDs": [20, 21] }
	],
	"Marquees": [
		{ "ID": 1, "marqueeType": "PuzzlePack", "TargetID": 20 },
		{ "ID": 2, "marqueeType": "PuzzlePack", "TargetID": 21 }
	],
	"MarqueeSections": [
		{ "ID": 1, "MarqueeIDs": [1, 2], "DisplayMax": 5 }
	],
	"StoreLayout": [
		{ "sectionType": "Marquee", "ID": 1 },
		{ "sectionType": "Category", "ID": 1 },
		{ "sectionType": "Category", "ID": 2 }
	]
}
