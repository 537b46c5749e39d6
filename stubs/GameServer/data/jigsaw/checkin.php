{
	"Mirrors": "$HOST$",
	"AppBehavior": {
		"PuzzlePlistHash": "1",
		"MinVersionRequired": "2.3",
		"BundleIAPs": ["bundle_9.group_4"]
	}
}
