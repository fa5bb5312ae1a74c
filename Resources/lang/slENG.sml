ENG
English
169565310350
//541
Item 0
Item 1
Item 2
Item 3
Item 4
Item 5
Item 6
Item 7
Item 8
Item 9
Item 10
Item 11
Item 12
Editable
Item 14
Item 15
Item 16
Item 17
Item 18
Item 19
Item 20
Item 21
Item 22
Item 23
Item 24
Item 25
Item 26
Item 27
Item 28
Item 29
Item 30
Item 31
Item 32
Item 33
Item 34
Item 35
Item 36
Item 37
Item 38
Item 39
Item 40
Item 41
Item 42
Item 43
Decimal places
Item 45
Item 46
Item 47
Item 48
Item 49
Item 50
Fractions
Concatenated
Decimal
Fractional
Item 55
Item 56
Item 57
Item 58
Item 59
Item 60
Item 61
Item 62
Item 63
Item 64
Item 65
Item 66
Item 67
Item 68
Item 69
Item 70
Item 71
Item 72
Item 73
Item 74
Item 75
Save as
Item 77
Item 78
Item 79
Item 80
Picture
Blank
From file
Text
Item 85
Item 86
Item 87
Item 88
Item 89
Everything
All
Item 92
Item 93
Item 94
Item 95
Item 96
Item 97
Item 98
Item 99
Item 100
Item 101
Item 102
Item 103
Item 104
Item 105
Item 106
Item 107
Item 108
Item 109
Item 110
Item 111
Item 112
Item 113
Item 114
Item 115
Item 116
Item 117
Item 118
Item 119
Item 120
Item 121
Item 122
Item 123
Item 124
Item 125
Item 126
Item 127
Item 128
Item 129
Item 130
Item 131
Item 132
Item 133
Item 134
Item 135
Item 136
Item 137
Item 138
Item 139
Item 140
Item 141
Item 142
Item 143
Item 144
Item 145
Item 146
Item 147
Item 148
Item 149
Item 150
Plots
2D plot
3D plot
Item 154
Reset size
Pause
Item 157
Item 158
Item 159
Item 160
Item 161
Item 162
Item 163
Item 164
Item 165
Item 166
Item 167
Item 168
Item 169
Item 170
Item 171
Item 172
Item 173
Item 174
Item 175
Item 176
Item 177
Item 178
Item 179
Item 180
Item 181
Item 182
Item 183
Item 184
Item 185
Item 186
Item 187
Item 188
Item 189
Item 190
Item 191
Item 192
Item 193
Item 194
Item 195
Item 196
Item 197
Item 198
Item 199
Item 200
Item 201
Item 202
Item 203
Item 204
Item 205
Item 206
Item 207
Item 208
Item 209
Item 210
Item 211
Item 212
Item 213
Item 214
Item 215
Item 216
Item 217
Item 218
Item 219
Item 220
Item 221
Item 222
Item 223
Item 224
Item 225
Item 226
Item 227
Item 228
Item 229
Item 230
Item 231
Item 232
Item 233
Item 234
Item 235
Item 236
Item 237
Item 238
Item 239
Item 240
Item 241
Item 242
Item 243
Item 244
Item 245
Item 246
Item 247
Item 248
Item 249
Acceleration
Activity
Angle
Area
Capacitance
Catalytic activity
Charge
Conductance
Dose
Electric current
Energy
Flow rate
Force
Force density
Force per length
Frequency
Illuminance
Inductance
Length
Luminous intensity
Magnetic field strength
Magnetic flux
Magnetic flux density
Mass
Money
Permeability
Permittivity
Potential
Power
Pressure
Resistance
Resolution
Substance
Temperature
Time
Torgue
Velocity
Viscosity dynamic
Viscosity kinematic
Volume
Item 290
Item 291
Item 292
Item 293
Item 294
Item 295
Item 296
Item 297
Item 298
Item 299
Item 300
Item 301
Item 302
Item 303
Item 304
Item 305
Item 306
Item 307
Item 308
Item 309
Item 310
Item 311
Item 312
Item 313
Item 314
Item 315
Item 316
Item 317
Item 318
Item 319
Item 320
Item 321
Item 322
Item 323
Item 324
Item 325
Item 326
Item 327
Item 328
Item 329
Item 330
Item 331
Item 332
Item 333
Item 334
Item 335
Item 336
Item 337
Item 338
Item 339
Item 340
Item 341
Item 342
Item 343
Item 344
Item 345
Item 346
Item 347
Item 348
Item 349
Item 350
Item 351
Item 352
Item 353
Item 354
Item 355
Item 356
Item 357
Item 358
Item 359
Item 360
Item 361
Item 362
Item 363
Item 364
Item 365
Item 366
Item 367
Item 368
Item 369
Item 370
Item 371
Item 372
Item 373
Item 374
Item 375
Item 376
Item 377
Item 378
Item 379
Item 380
Item 381
Item 382
Item 383
Item 384
Item 385
Item 386
Item 387
Item 388
Item 389
Item 390
Item 391
Item 392
Item 393
Item 394
Item 395
Item 396
Item 397
Item 398
Item 399
Item 400
Item 401
Item 402
Item 403
Item 404
Item 405
Item 406
Item 407
Item 408
Item 409
Item 410
Item 411
Item 412
Item 413
Item 414
Item 415
Item 416
Item 417
Item 418
Item 419
Item 420
Item 421
Item 422
Information
Item 424
Item 425
Item 426
Item 427
Item 428
Item 429
Item 430
Item 431
Item 432
Item 433
Item 434
Item 435
Item 436
Item 437
Item 438
Item 439
Item 440
Item 441
Item 442
Item 443
Item 444
Item 445
Item 446
Item 447
Item 448
Item 449
Item 450
Item 451
Item 452
Item 453
Item 454
Item 455
Item 456
Item 457
Item 458
Item 459
Item 460
Item 461
Item 462
Item 463
Item 464
Item 465
Item 466
Item 467
Item 468
Item 469
Item 470
Item 471
Item 472
Item 473
Item 474
Item 475
Item 476
Item 477
Item 478
Item 479
Item 480
Item 481
Item 482
Item 483
Item 484
Item 485
Item 486
Item 487
Item 488
Item 489
Item 490
Item 491
Item 492
Item 493
Item 494
Item 495
Item 496
Item 497
Item 498
Item 499
Item 500
Item 501
Item 502
Item 503
Item 504
Item 505
Item 506
Item 507
Item 508
Item 509
Item 510
Item 511
Item 512
Item 513
Item 514
Item 515
Item 516
Item 517
Item 518
Item 519
Item 520
Item 521
Item 522
Item 523
Item 524
Animate over
Animation speed
Recalculate
Current frame
Item 529
Freeze
Once
Looped
Stop
Auto-rotation
Reverse
Item 536
Item 537
Item 538
Exponential threshold
Angular velocity
//115
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
 (built-in function)
//94
Empty operands
Empty operators
Function is not defined
The number of variables is equal to the number of equations. Nonlinear systems are not supported
The argument must be a non-characteristic scalar quantity
Limits of integration must be integer
Error type conversion (type does not match the specified, the value is out of range)
Argument can not be equal to zero
No result
Critical error
Parameter Restore
Uncertainty of the result
Argument must be a positive integer
Invalid rounding parameters
The variable of integration is not specified
The limits of integration must be real
Real roots do not exist
Systems of inequalities are not supported
File not found: 
Error in the initialization of the XMCD file
Can not display control
Can not recognize the XMCD file
The real part must be greater than 0
Can not save all the changes in the XMCD file
One of the arguments is a different dimension
Operation undone by the user
Argument must be a vector
Requires a more perfect version of the program to open the file
Requires a more perfect version of the plugin to open the file
The file of resources required for the Plugin is not found
Possible compatibility problems when load
Load errors
Unable to enable Plugin
{0} requires {1} version {2} or newer
{0} requires the plugin {1} version {2} or newer
{0} requires the plugin {1} version {2} ({3}), which is not found
Possible problems were found while enabling {0}:
Enable {0} anyway?
Wrong Domain or IP specified
Wrong login specified
Wrong password specified
Wrong ID session specified
Undefined function
The result is greater than max positive acceptable
The result is less than min negative acceptable
Argument must be a string
Text can not be recognized
Wrong arguments
This action can not be performed with regular text
the result of calculation is above maximal possible for Byte type
Unknown file format
File is empty
Result is above max allowed when increasing
Result is below min allowed when decreasing
Increase maximum number length
Invalid arguments. Arguments must be specified as variables
Base must be greater than 2 and cannot be 1
Division by zero is impossible
Logarithm is not defined for zero
Argument must be a real number
The number of rows or columns does not match
Matrix dimensions do not match
Divisor matrix must be square
Vector product does not exist
No result
Matrix must be square
Factorial is undefined for this
The matrix has no inverse
This example can not be inserted
Argument must be a matrix or vector
No solutions found for this equation
Logarithm base can not be equal to zero
Logarithm base cannot be 1
Error when inserting matrix
Units do not match
Can not insert
Can not parse
Select expression
Can not complete export of the expression
Units of measure are not compatible. It is not possible to perform the operation with numbers having units of measurement
The type of argument is not suitable for this function. Use a type function is '.u' for units and '.t' for text strings
It is impossible to visualize so long expression
Result is placed in the clipboard
Variables highlight
Variables Assign
File not exists
Fill in a file name
File with that name already exists. Continue?
No applicable element
Password cannot be empty
Entered passwords do not match
Wrong password
The value of the output parameter is not defined
Variable is not defined
//1
Contents
//126
Tooltip 0
Tooltip 1
Tooltip 2
Tooltip 3
Tooltip 4
Tooltip 5
Tooltip 6
Tooltip 7
Tooltip 8
Tooltip 9
Tooltip 10
Tooltip 11
Tooltip 12
Tooltip 13
Tooltip 14
Tooltip 15
Tooltip 16
Tooltip 17
Tooltip 18
Tooltip 19
Tooltip 20
Tooltip 21
Tooltip 22
Tooltip 23
Tooltip 24
Tooltip 25
Tooltip 26
Tooltip 27
Tooltip 28
Tooltip 29
Tooltip 30
Tooltip 31
Tooltip 32
Tooltip 33
Tooltip 34
Tooltip 35
Tooltip 36
Tooltip 37
Tooltip 38
Tooltip 39
Tooltip 40
Tooltip 41
Base of the natural logarithm
Root of a number
Tooltip 44
Tooltip 45
Tooltip 46
Tooltip 47
Tooltip 48
Tooltip 49
Tooltip 50
Tooltip 51
Tooltip 52
Tooltip 53
Tooltip 54
Tooltip 55
Tooltip 56
Tooltip 57
Tooltip 58
Tooltip 59
Tooltip 60
Tooltip 61
Tooltip 62
Tooltip 63
Tooltip 64
Tooltip 65
Tooltip 66
Tooltip 67
Tooltip 68
Tooltip 69
Tooltip 70
Tooltip 71
Tooltip 72
Tooltip 73
Tooltip 74
Tooltip 75
Tooltip 76
Tooltip 77
Tooltip 78
Tooltip 79
Tooltip 80
Tooltip 81
Tooltip 82
Tooltip 83
Tooltip 84
Tooltip 85
Tooltip 86
Tooltip 87
Tooltip 88
Tooltip 89
Tooltip 90
Tooltip 91
Tooltip 92
Tooltip 93
Tooltip 94
Tooltip 95
Tooltip 96
Tooltip 97
Tooltip 98
Tooltip 99
Tooltip 100
Tooltip 101
Tooltip 102
Tooltip 103
Tooltip 104
Tooltip 105
Tooltip 106
Tooltip 107
Tooltip 108
Tooltip 109
Tooltip 110
Tooltip 111
Tooltip 112
Tooltip 113
Tooltip 114
Tooltip 115
Tooltip 116
Tooltip 117
Tooltip 118
Tooltip 119
Tooltip 120
Tooltip 121
Tooltip 122
Tooltip 123
Tooltip 124
Ratio of a circle's circumference to its diameter
